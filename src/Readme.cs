/*
 * Asset data for a readme: an icon, a title, a layout flag and linked text sections.
 */
using UnityEngine;
using System;

public class Readme : ScriptableObject
{
    public Texture2D icon;
    public String title;
    public Section[] sections;
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public String heading, text, linkText, url;
    }
}
