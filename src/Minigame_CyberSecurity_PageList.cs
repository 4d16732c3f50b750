/*
 * Holds a list of cyber security pages assigned in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class Minigame_CyberSecurity_PageList : MonoBehaviour
{
    public List<Minigame_CyberSecurity_Page> pages;
}
