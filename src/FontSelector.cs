using UnityEngine;

// Holds the fonts of each font group (Standard, Russian, Korean, Japanese, Chinese ...) and
// activates those of the group of the game's language.
public class FontSelector : MonoBehaviour
{
    public string[] font_groups_ = new string[0];
    public GameObject[] fonts_ = new GameObject[0];     // per group: the object holding its fonts

    public void LoadFonts(string font_group)
    {
        StaticDbg.__LOG("LoadFonts " + font_group);

        for (int i = 0; i < fonts_.Length && i < font_groups_.Length; ++i)
        {
            NGUITools.SetActive(fonts_[i], font_groups_[i] == font_group);
        }
    }
}
