using UnityEngine;
using System.Collections;

namespace Brivenex.UserInterface.Loading
{
  /// <summary>
  /// Shows a spinning preview and rotating tips. Once data loading completes, it fades out the menu
  /// music, loads the scene, and then removes itself.
  /// </summary>
  public class LoadingScreen : Brivenex.UserInterface.Interface
  {
    public GameObject m_Container;
    public GameObject[] m_PreviewObjects;
    public byte m_PreviewLayer = 5;
    private GameObject m_Preview;
    public Rotator m_Rotator;

    public SceneLoad m_SceneLoad;

    public Brivenex.UserInterface.Text.Title text_Tips;
    public int MinimumTipIndex;
    public int MaximumTipIndex;

    public GameObject UICamera;

    private void OnEnable() {
      // Spawn a new loading item
      Spawn();

      // Hook in Data events
      Data.DataManager.LoadComplete += LoadComplete;

      // Create Tip Timer
      InvokeRepeating("SetTip",0.0f,20f);
      // The direct call sets a tip this frame. The repeat then replaces it every 20 seconds until
      // CancelInvoke in OnDisable.
      SetTip();

      // Disable UICamera
      SetUICameraState(false);
    }

    /// <summary>
    /// Undoes OnEnable: unhooks the load event, stops the tip timer, and turns the UI camera back
    /// on.
    /// </summary>
    public override void OnDisable() {
      base.OnDisable();

      // Unhook data events
      Data.DataManager.LoadComplete -= LoadComplete;

      // Cancel Tip timer
      CancelInvoke();

      // Renable UICamera. Not the best behaviour as it should be singleton managed
      SetUICameraState(true);
    }

    private void SetTip() {
      // Select a tip at random from the range
      text_Tips.Key = Random.Range(MinimumTipIndex, MaximumTipIndex + 1);

      // Localize the text object
      text_Tips.Localize();
    }

    private void Spawn() {
      if(m_Rotator != null) {
        // Cleanup any old objects
        if(m_Preview != null) {
          Destroy(m_Preview);
        }

        // Select one of the options and add it
        if(m_PreviewObjects.Length > 0) {
          // The upper bound is exclusive, so every index is valid. An empty array leaves no
          // preview.
          m_Preview = Instantiate(m_PreviewObjects[Random.Range(0,m_PreviewObjects.Length)]) as GameObject;
          m_Preview.transform.parent = m_Rotator.transform;
          // Runs after parenting, so the new preview and all its children take m_PreviewLayer.
          SetLayer(m_Rotator.transform);
          m_Preview.transform.localPosition = Vector3.zero;
          m_Preview.transform.localRotation = Quaternion.identity;
          m_Preview.transform.localScale = Vector3.one;

          m_Rotator.Restart();
        }
      }
    }

    private void SetLayer(Transform item) {
      Transform[] children = item.GetComponentsInChildren<Transform>();
      for(int it=0; it<children.Length; it++) {
        children[it].gameObject.layer = m_PreviewLayer;
      }
    }

    //
    // Event Handling
    //

    public void LoadComplete() {
      DarkTonic.MasterAudio.PlaylistController[] controllers = DarkTonic.MasterAudio.PlaylistController.Instances.ToArray();

      // Search the array of playlists for the MusicLoop
      for(int it=0; it<controllers.Length; it++) {
        // Only the first controller playing "MenuMusic" is handled. If none is found, no fade
        // starts and the scene is never loaded from here.
        if(controllers[it].CurrentPlaylist.playlistName.Equals("MenuMusic")) {
          // Found the playlist, fade it out before removing
          controllers[it].FadeToVolume(0.0f,1.0f);

          // The coroutine waits for the same one second as the volume fade before it loads.
          StartCoroutine(AnimateOut(controllers[it]));

          break;
        }
      }
    }

    private IEnumerator AnimateOut(DarkTonic.MasterAudio.PlaylistController playlistController) {
      // Wait for a second to fade the music
      yield return new WaitForSeconds(1.0f);

      // Waits another second after the load request before it removes the screen and stops the
      // faded playlist.
      m_SceneLoad.Load();

      // Wait for a second after the load
      yield return new WaitForSeconds(1.0f);

      UserInterface.Instance.RemoveInterface(this);

      playlistController.StopPlaylist(false);

      // Destroy Loading Screen
      Destroy(this.gameObject);
    }

    public void SetUICameraState(bool state) {
      // Toggles the shared UI camera object. Turning it off also hides every interface that
      // renders through it.
      UserInterface.Instance.UICamera.gameObject.SetActive(state);
    }
  }
}
