/*
 * A serializable record of four picture names and an explanation, where picture1 is the one
 * treated as correct.
 */
using UnityEngine;
using System;

[Serializable]
public class Minigame_WBFCA_Question
{
    public string picture1;
    public string picture2;
    public string picture3;
    public string picture4;

    public string explanation;
}
