using UnityEngine;

namespace Brivenex.UserInterface.EntrySelect
{
    /// <summary>
    /// One candidate entrance: the door item and the walking path to it. Targeting it moves the
    /// camera to it, and its action makes it the structure's entrance.
    /// </summary>
    public class EntrySelectItem : Item.Item
    {
        public Brivenex.Items.DesignData DesignData;
        public Vector3[] Path;

        [SerializeField] public SpriteText Label;

        private Design m_Design;

        public void Initialize(Design design, Brivenex.Items.DesignData designData, Vector3[] path, int index)
        {
            m_Design = design;
            Interface = design;
            DesignData = designData;
            Path = path;

            if (Label != null)
            {
                Label.Text = string.Empty + (index + 1);
            }
        }

        private void Start()
        {
            AutoSpriteControlBase control = GetComponent<AutoSpriteControlBase>();
            if (control != null)
            {
                control.AddInputDelegate(Interaction);
            }
        }

        public override void OnTarget()
        {
            base.OnTarget();

            // Looking at another entrance than the chosen one takes the chosen one's mark away
            // until it is chosen again.
            if (Targetted && m_Design != null)
            {
                m_Design.RemoveEntrance(this);
                m_Design.ViewEntrance(this);
            }
        }

        public override void Action(bool state)
        {
            if (state && m_Design != null)
            {
                m_Design.SetEntrance(this);
            }

            base.Action(state);
        }
    }
}
