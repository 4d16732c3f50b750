/*
 * Holds the static course catalogue that maps a mnemonic to the product code, type, title,
 * description, folder and launch arguments HUB_Main uses to build and launch a tile. Lookup scans
 * the full list in order and returns the first entry whose mnemonic is exactly equal, or null,
 * which InitializeList logs as a missing course. A second list of nine entries repeats a subset as
 * separate objects, and companies pairs a display name with each list; Lookup itself always reads
 * the full list.
 */
using System.Collections.Generic;

public class HUB_panelDataLookup
{
    /// <summary>
    /// The == comparison is ordinal and case-sensitive, so the server's mnemonic must match
    /// exactly; every mnemonic in data is distinct, so the first match is the only one.
    /// </summary>
    public static HUB_PanelDataItem Lookup(string mnemonic)
    {
        foreach (HUB_PanelDataItem panelDataItem in data)
        {
            if (panelDataItem.mnemonic == mnemonic)
            {
                return panelDataItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Thirty-one entries: twenty core courses, one nudge, nine primers and one pulse survey; their
    /// order here does not matter, since InitializeList sorts by title. The eight GDPR primer
    /// entries share product code gdpr_primer and folder GDPR_Primer, so they resolve to one build
    /// and one executable and differ only in mnemonic, description and the --CourseMnemonic
    /// argument; because disabledButtonList keys on path plus arguments, two variants running at
    /// once get separate entries. Entries given no parameters store an empty string, so LaunchApp
    /// appends only a space.
    /// </summary>
    public static List<HUB_PanelDataItem> data = new List<HUB_PanelDataItem>
    {
        // core courses
        new HUB_PanelDataItem("abc","abc", APPTYPE.CORE, "Anti bribery & corruption", "This eLearning course covers Anti bribery & corruption."),
        new HUB_PanelDataItem("amll","amll", APPTYPE.CORE, "Anti Money Laundering", "This eLearning course covers Anti Money Laundering."),
        new HUB_PanelDataItem("approved_persons","approved_persons", APPTYPE.CORE, "Approved Persons Regime", "This course covers what you need to know about the approved persons regime for people who perform a controlled function."),
        new HUB_PanelDataItem("cfa_2017","cfa_2017", APPTYPE.CORE, "Criminal Finances Act 2017", "Companies and partnerships that don't prevent tax evasion by members of staff or external agents are criminally liable, even if they are not involved or even unaware of it. Don't get caught out!"),
        new HUB_PanelDataItem("client_assets","client_assets", APPTYPE.CORE, "Client Assets (CASS)", "This eLearning course covers Client Assets (CASS)."),
        new HUB_PanelDataItem("complaints", "complaints", APPTYPE.CORE, "Complaints", "This eLearning course covers how you should deal with client complaints."),
        new HUB_PanelDataItem("conflicts","conflicts", APPTYPE.CORE, "Conflicts of Interest", "This course covers conflicts of interests and what you shoudl avoid."),
        new HUB_PanelDataItem("cyber_security","cyber_security", APPTYPE.CORE, "Cyber Security", "This eLearning course covers Cyber Security."),
        new HUB_PanelDataItem("data_protection","data_protection", APPTYPE.CORE, "Data Protection Act", "Core eLearning course on the Data Protection Act of 1998."),
        new HUB_PanelDataItem("directors_and_officers","directors_and_officers", APPTYPE.CORE, "Directors and Officers", "This course covers the basics of what you need to know as a company director or officer."),
        new HUB_PanelDataItem("discrimination","discrimination", APPTYPE.CORE, "Equality & Diversity", "This eLearning course covers Equality and Diversity."),
        new HUB_PanelDataItem("ethics", "ethics", APPTYPE.CORE, "Ethics", "This eLearning course covers Ethics."),
        new HUB_PanelDataItem("fca_compliance_overview","fca_compliance_overview", APPTYPE.CORE, "FCA Compliance Overview", "This eLearning course covers FCA Compliance Overview."),
        new HUB_PanelDataItem("financial_promotions","financial_promotions", APPTYPE.CORE, "Financial Promotions", "This eLearning course covers Financial Promotions."),
        new HUB_PanelDataItem("fraud", "fraud", APPTYPE.CORE, "Fraud", "This eLearning course covers what you should know about fraud."),
        new HUB_PanelDataItem("general_data_protection_regulation","general_data_protection_regulation", APPTYPE.CORE, "GDPR", "This eLearning course covers General Data Protection Regulation."),
        new HUB_PanelDataItem("market_abuse","market_abuse", APPTYPE.CORE, "Market Abuse", "This eLearning course covers what you should know about Market Abuse."),
        new HUB_PanelDataItem("pci_front_of_house","pci_front_of_house", APPTYPE.CORE, "PCI", "This course covers the payment card industry requirements and fraud prevention for customer facing staff."),
        new HUB_PanelDataItem("treating_customers_fairly","treating_customers_fairly", APPTYPE.CORE, "Treating Customers Fairly", "The FCA Treating Customers Fairly initiative aims to deliver six improved outcomes for retail consumers, and we should be focused on trying to achieve these outcomes."),
        new HUB_PanelDataItem("whistleblowing","whistleblowing", APPTYPE.CORE, "Whistleblowing", "This eLearning course covers Whistleblowing."),

        // nudges
        new HUB_PanelDataItem("nudges", "nudges", APPTYPE.NUDGE, "Nudges", "Learn and retain Welbera procedures with Nudges, using 'spaced repetition' learning principles."),

        // primer
        new HUB_PanelDataItem("gdpr_primer","gdpr_primer", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR", "GDPR_Primer", "--CourseMnemonic gdpr_primer"),

        new HUB_PanelDataItem("gdpr_primer","gdpr_primer_ipr", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR (IPR)", "GDPR_Primer", "--CourseMnemonic gdpr_primer_ipr"),
        new HUB_PanelDataItem("gdpr_primer","gdpr_primer_hal", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR (HAL)", "GDPR_Primer", "--CourseMnemonic gdpr_primer_hal"),
        new HUB_PanelDataItem("gdpr_primer","gdpr_primer_bpr", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR (BPR)", "GDPR_Primer", "--CourseMnemonic gdpr_primer_bpr"),
        new HUB_PanelDataItem("gdpr_primer","gdpr_primer_property", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR (Property)", "GDPR_Primer", "--CourseMnemonic gdpr_primer_property"),
        new HUB_PanelDataItem("gdpr_primer","gdpr_primer_clts", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR (CLTS)", "GDPR_Primer", "--CourseMnemonic gdpr_primer_clts"),
        new HUB_PanelDataItem("gdpr_primer","gdpr_primer_actls", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR (All Central Teams and Legal Support)", "GDPR_Primer", "--CourseMnemonic gdpr_primer_actls"),
        new HUB_PanelDataItem("gdpr_primer","gdpr_primer_bsv", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR (BSV)", "GDPR_Primer", "--CourseMnemonic gdpr_primer_bsv"),

        new HUB_PanelDataItem("gardavel_primer","gardavel_primer", APPTYPE.PRIMER, "GARDAVEL GDPR and Info Sec", "GARDAVEL GDPR and Information Security Course. Do you know enough to keep our client happy?"),

        // pulse surveys
        new HUB_PanelDataItem("pulse", "pulse", APPTYPE.PULSE_SURVEY, "Pulse Survey", "This is a short survey to help us learn from your experiences."),
    };

    /// <summary>
    /// Nine entries, each with the same values as its counterpart in data but as a separate object;
    /// Lookup never searches this list.
    /// </summary>
    public static List<HUB_PanelDataItem> FenvatroEvvotia = new List<HUB_PanelDataItem>
    {
        // core courses
        new HUB_PanelDataItem("amll","amll", APPTYPE.CORE, "Anti Money Laundering", "This eLearning course covers Anti Money Laundering."),
        new HUB_PanelDataItem("cyber_security","cyber_security", APPTYPE.CORE, "Cyber Security", "This eLearning course covers Cyber Security."),
        new HUB_PanelDataItem("data_protection","data_protection", APPTYPE.CORE, "Data Protection Act", "Core eLearning course on the Data Protection Act of 1998."),
        new HUB_PanelDataItem("discrimination","discrimination", APPTYPE.CORE, "Equality & Diversity", "This eLearning course covers Equality and Diversity."),
        new HUB_PanelDataItem("general_data_protection_regulation","general_data_protection_regulation", APPTYPE.CORE, "GDPR", "This eLearning course covers General Data Protection Regulation."),

        // nudges
        new HUB_PanelDataItem("nudges", "nudges", APPTYPE.NUDGE, "Nudges", "Learn and retain Welbera procedures with Nudges, using 'spaced repetition' learning principles."),

        // primer
        new HUB_PanelDataItem("gdpr_primer","gdpr_primer", APPTYPE.PRIMER, "GDPR", "GDPR Primer is a quick fun game with practical examples of GDPR", "GDPR_Primer", "--CourseMnemonic gdpr_primer"),
        new HUB_PanelDataItem("gardavel_primer","gardavel_primer", APPTYPE.PRIMER, "GARDAVEL GDPR and Info Sec", "GARDAVEL GDPR and Information Security Course. Do you know enough to keep our client happy?"),

        // pulse surveys
        new HUB_PanelDataItem("pulse", "pulse", APPTYPE.PULSE_SURVEY, "Pulse Survey", "This is a short survey to help us learn from your experiences."),
    };

    /// <summary>
    /// Pairs a display name with the course list it offers; the constructor stores the list
    /// reference itself, so the entry shares the static list.
    /// </summary>
    public class Companies
    {
        public Companies(string name, List<HUB_PanelDataItem> courses)
        {
            this.name = name;
            this.courses = courses;
        }
        public string name;
        public List<HUB_PanelDataItem> courses;
    }

    /// <summary>
    /// Two entries; the one named All points at the full data list.
    /// </summary>
    public static List<Companies> companies = new List<Companies>
    {
        new Companies("Fenvatro & Evvotia", FenvatroEvvotia),
        new Companies("All", data),
    };
}
