using UnityEngine;
using Brivenex.UserInterface;

namespace Brivenex.Equipment
{
    /// <summary>
    /// The laser level. Set up (animation event SetUpLaser) it switches on the scanner whose
    /// ScanType matches the laser substate; taken down it switches them all off.
    /// </summary>
    public class Laser : Equipment
    {
        [SerializeField]
        public Scanner.Scanner[] Scanners = new Scanner.Scanner[0];

        public override void Activate()
        {
            Brivenex.UserInterface.Equipment screen = FindObjectOfType<Brivenex.UserInterface.Equipment>();
            if (screen == null)
                return;

            Scanner.ScanType type = Scanner.ScanType.NONE;
            switch (screen.Substate)
            {
                case Substate.TOOL_LASER_ROAD: type = Scanner.ScanType.ROAD; break;
                case Substate.TOOL_LASER_SIDEWALK: type = Scanner.ScanType.SIDEWALK; break;
                case Substate.TOOL_LASER_DESIGN: type = Scanner.ScanType.DESIGN; break;
                case Substate.TOOL_LASER_BLUEPRINT: type = Scanner.ScanType.BLUEPRINT; break;
            }

            foreach (Scanner.Scanner scanner in Scanners)
                scanner.gameObject.SetActive(scanner.Constraints.ScanType == type);
        }

        public override void Deactivate()
        {
            foreach (Scanner.Scanner scanner in Scanners)
                scanner.gameObject.SetActive(false);
        }
    }
}
