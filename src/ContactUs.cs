/*
 * Send copies the form into sendData and posts it as form fields together with the course
 * mnemonic, while status shows the sending text; OnSent then fills status with the outcome. Only a
 * successful send clears the message and resets the subject, so after a failure the form keeps its
 * text and subject for another try.
 */
using System;
using BestHTTP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The contact form of the sign-in screens. The sign-in talkers set its subject to match the error
/// that led here and take their "no e-mail" and 406 texts from it. Send posts the form to
/// GeneralData.ContactURL and shows the outcome in status.
/// </summary>
public class ContactUs : MonoBehaviour
{
    [Serializable]
    public class ContactSendServerData
    {
        /// <summary>
        /// Sent as the member's name text (for example "trial_request"), through ToString in Send.
        /// </summary>
        public enum SubjectType
        {
            none,
            trial_request
        }

        public string email;
        public SubjectType subject;
        public string message;
    }

    public InputField email;
    public InputField message;
    public TextMeshProUGUI status;

    ContactSendServerData sendData = new ContactSendServerData();

    void OnEnable()
    {
        // Only an empty field is filled in, so an address the player typed earlier stays.
        if (email.text == string.Empty && GeneralData.UserEmailAddress != null)
            email.text = GeneralData.UserEmailAddress;
        status.text = string.Empty;
    }

    public void SetSubject(ContactSendServerData.SubjectType subjectType)
    {
        sendData.subject = subjectType;
    }

    public string ErrorNoEmailEntered()
    {
        return translate.instance.ConvertString("Please enter your email address to sign in.");
    }

    public string Error406()
    {
        return translate.instance.ConvertString("This email address is not registered for this course. Please check it, or contact us to ask for access.");
    }

    public void Send()
    {
        sendData.email = email.text;
        sendData.message = message.text;

        HTTPRequest request = new HTTPRequest(new Uri(GeneralData.ContactURL), HTTPMethods.Post, OnSent);
        request.AddField("email", sendData.email);
        request.AddField("subject", sendData.subject.ToString());
        request.AddField("message", sendData.message);
        request.AddField("course_mnemonic", GeneralData.CourseMnemonic);
        // Each send must reach the server rather than be answered from BestHTTP's cache.
        request.DisableCache = true;
        request.Send();
        status.text = translate.instance.ConvertString("Sending Data");
    }

    void OnSent(HTTPRequest request, HTTPResponse response)
    {
        if (request.State == HTTPRequestStates.Finished && response.IsSuccess)
        {
            status.text = translate.instance.ConvertString("Thank you, your message has been sent.");
            message.text = string.Empty;
            // Later messages are not filed under the subject of the error that led here.
            sendData.subject = ContactSendServerData.SubjectType.none;
        }
        else
        {
            // A status code when the server answered, else the request's state name (such as a
            // timeout or error).
            status.text = translate.errorOops + (response != null ? response.StatusCode.ToString() : request.State.ToString());
        }
    }
}
