// Stand-in for EZ GUI (AnB Software, not on this machine): a text label; it keeps its text and colour.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;

    public string Text
    {
        get => text;
        set => text = value;
    }

    public void SetColor(Color c) => color = c;
}
