using UnityEngine;
using Brivenex.Input;
using Brivenex.TerrainEngineExpanded;

namespace Brivenex.Equipment
{
    /// <summary>
    /// The shovel. While it is held its terrain cursor (a Modification under the tool) follows the
    /// camera; the main action digs at the cursor, left and right step the modification type.
    /// </summary>
    public class ShovelTool : Equipment
    {
        [SerializeField]
        public Modification Cursor;

        private void OnEnable()
        {
            InterfaceInput.OnActionMain += Dig;
            InterfaceInput.OnActionLeft += PreviousType;
            InterfaceInput.OnActionRight += NextType;
        }

        private void OnDisable()
        {
            InterfaceInput.OnActionMain -= Dig;
            InterfaceInput.OnActionLeft -= PreviousType;
            InterfaceInput.OnActionRight -= NextType;
        }

        private void Dig(bool state)
        {
            if (state && Player.Player.Instance.AllowControl)
            {
                Cursor.Action();
            }
        }

        private void PreviousType(bool state)
        {
            if (state)
            {
                Cursor.PreviousModificationType();
            }
        }

        private void NextType(bool state)
        {
            if (state)
            {
                Cursor.NextModificationType();
            }
        }
    }
}
