using UnityEngine;

using Brivenex.Input;

namespace Brivenex.UserInterface
{
    /// <summary>
    /// TRAILER: the screen inside the trailer. Its stations walk the player to the build team or
    /// the wardrobe and open that screen over this one; Leave (or cancel) takes the player out.
    /// When a station's screen closes, the player is back at the trailer's entry.
    /// </summary>
    public class TrailerMenu : Interface
    {
        private Brivenex.Trailer.Trailer Trailer
        {
            get { return City.CityControl.Instance.Vehicles.Trailer; }
        }

        public override void SetInput(bool state)
        {
            if (state)
            {
                if (!listening_MenuInput_OnCancel)
                {
                    MenuInput.OnCancel += Cancel;
                    listening_MenuInput_OnCancel = true;
                }

                if (Trailer.State == Brivenex.Trailer.State.WARDROBE)
                {
                    Player.Player.Instance.Wardrobe(false);
                }

                if (Trailer.State == Brivenex.Trailer.State.BUILD_TEAM || Trailer.State == Brivenex.Trailer.State.WARDROBE)
                {
                    Trailer.SetState(Brivenex.Trailer.State.ENTRY);
                }
            }
            else if (listening_MenuInput_OnCancel)
            {
                MenuInput.OnCancel -= Cancel;
                listening_MenuInput_OnCancel = false;
            }
        }

        public override void Cancel(bool state)
        {
            if (state)
            {
                Leave();
            }
        }

        public void BuildTeam()
        {
            Trailer.SetState(Brivenex.Trailer.State.BUILD_TEAM);
            UserInterface.Instance.SetState(InterfaceState.BUILDTEAM, false);
        }

        public void Wardrobe()
        {
            Trailer.SetState(Brivenex.Trailer.State.WARDROBE);
            Player.Player.Instance.Wardrobe(true);
            UserInterface.Instance.SetState(InterfaceState.WARDROBE, false);
        }

        /// <summary>
        /// Only from the entry, once the trailer has finished animating.
        /// </summary>
        public void Leave()
        {
            if (Trailer.State == Brivenex.Trailer.State.ENTRY && !Trailer.IsAnimating)
            {
                Trailer.SetState(Brivenex.Trailer.State.NONE);
            }
        }
    }
}
