using UnityEngine;

namespace Brivenex.UserInterface.Text
{
    /// <summary>
    /// How a key label looks in one button state: its colour, and how far it sits from the key's
    /// centre in Direction.
    /// </summary>
    [System.Serializable]
    public class Modify
    {
        public Color Color = Color.white;
        public float Offset;
        public OffsetDirection Direction;

        public void Adjust(SpriteText spriteText)
        {
            if (spriteText == null)
            {
                return;
            }

            spriteText.SetColor(Color);

            Vector3 position = spriteText.transform.localPosition;
            position.x = Direction == OffsetDirection.RIGHT ? Offset : -Offset;
            spriteText.transform.localPosition = position;
        }
    }
}
