using UnityEngine;

namespace Brivenex.UserInterface.Text
{
    /// <summary>
    /// A label: the SpriteText it writes to, wired in the inspector or found on the same object.
    /// </summary>
    public class Text : MonoBehaviour
    {
        [SerializeField]
        private SpriteText m_Content;

        public SpriteText Content
        {
            get { return m_Content ?? (m_Content = GetComponent(typeof(SpriteText)) as SpriteText); }
            set { m_Content = value; }
        }

        public virtual void SetText(string text)
        {
            if (Content != null)
            {
                Content.Text = text;
            }
        }
    }
}
