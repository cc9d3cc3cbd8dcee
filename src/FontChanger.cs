/*
 * Change assigns the first loaded replacement font whose name equals fontName to the label, and
 * logs a warning when none matches.
 */
using UnityEngine;

public class FontChanger : MonoBehaviour {

    public string fontName;
    public UILabel label;

    public void Change()
    {
        for (int i = 0; i < AssetReplacementLoader.Instance.Fonts.Count; ++i)
        {
            if (AssetReplacementLoader.Instance.Fonts[i].name == fontName)
            {
                label.bitmapFont = AssetReplacementLoader.Instance.Fonts[i];
                return;
            }
        }

        Debug.LogWarning("Atlas not found " + fontName);
    }
}
