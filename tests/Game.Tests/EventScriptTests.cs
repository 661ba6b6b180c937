/*
 * Checks the engine's event-script components by building each owner object inactive, adding and
 * configuring its scripts, and only then activating it, so the scripts start with every field
 * already set. Time is advanced with EngineHost.Step. Results are read from object activity,
 * transforms, lights, render settings and audio sources. Container and Inactive build the shared
 * fixtures: a delayed activation list, and a target that starts off, so a later active state can
 * come only from the script under test.
 */
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// The terrain engine's event scripts on scene objects, set up as a scene holds them: each fires
/// its containers, spawns, sounds or light fades on enable, on a key or over time.
/// </summary>
public class EventScriptTests : GameTest
{
    /// <summary>
    /// Copies the given objects into a fresh GoToActive list, with the delay the tests then check
    /// by stepping frames past it.
    /// </summary>
    static ActiveDisableContainer Container(float Delay, params GameObject[] ToActive)
    {
        return new ActiveDisableContainer { Delay = Delay, GoToActive = new List<GameObject>(ToActive) };
    }

    static GameObject Inactive(string Name)
    {
        GameObject Target = new GameObject(Name);
        Target.SetActive(false);
        return Target;
    }

    [Fact]
    public void DestroyEventDestroysOnTimeAndFiresItsDelayedContainer()
    {
        GameObject Parent = new GameObject("Parent");
        GameObject Target = Inactive("Target");
        GameObject Owner = new GameObject("Owner");
        Owner.transform.parent = Parent.transform;
        // Owner is parented to Parent and deactivated before the script is added, so the script
        // sees DestroyTime, DestroyParent and OnDestroy only once it is enabled below. With
        // DestroyParent set, the parent is expected to go with the owner.
        Owner.SetActive(false);
        DestroyEventScript Script = Owner.AddComponent<DestroyEventScript>();
        Script.DestroyTime = 0.5f;
        Script.DestroyParent = true;
        Script.OnDestroy = Container(0.5f, Target);
        Owner.SetActive(true);

        // The two 20-frame steps bracket the 0.5 DestroyTime: the owner survives the first and is
        // gone, with its parent, after the second. Unity's overloaded == reports destroyed objects
        // as null.
        EngineHost.Step(20);
        Assert.True(Owner != null);
        EngineHost.Step(20);
        Assert.True(Owner == null && Parent == null);
        // The owner is gone, yet its delayed container still fires when the delay has passed.
        Assert.False(Target.activeSelf);
        EngineHost.Step(40);
        Assert.True(Target.activeSelf);
    }

    [Fact]
    public void InstanciateEventsSpawnAheadOfTheirObject()
    {
        GameObject Prefab = Inactive("Spark");
        GameObject Owner = new GameObject("Owner");
        Owner.transform.position = new Vector3(1, 2, 3);
        Owner.SetActive(false);
        InstanciateEventScript Script = Owner.AddComponent<InstanciateEventScript>();
        Script.ToInstanciate = Prefab;
        Script.ForwardPower = 2;
        Script.PositionOffset = Vector3.up;
        Script.AutoDisable = true;
        RandomInstanciateEventScript Random = Owner.AddComponent<RandomInstanciateEventScript>();
        Random.ToInstanciates = new[] { Prefab, Prefab };
        Random.UseAsParent = true;
        Owner.SetActive(true);
        EngineHost.Step(2);

        // The owner sits at (1, 2, 3) with its default rotation facing +z. PositionOffset adds (0,
        // 1, 0) and ForwardPower 2 adds (0, 0, 2), giving (1, 3, 5).
        Assert.Equal(new Vector3(1, 3, 5), Script.CreatedObject.transform.position);
        Assert.False(Script.enabled);
        // With UseAsParent the random spawn is childed to the owner and sits at the owner's
        // position, with no offset.
        Assert.Equal(Owner.transform, Random.CreatedObject.transform.parent);
        Assert.Equal(new Vector3(1, 2, 3), Random.CreatedObject.transform.position);
        Assert.False(Random.enabled);
    }

    [Fact]
    public void KeyEventTogglesBehavioursAndRunsItsContainers()
    {
        GameObject Down = Inactive("Down"), Held = Inactive("Held");
        GameObject Owner = new GameObject("Owner");
        Light Lamp = Owner.AddComponent<Light>();
        Owner.SetActive(false);
        KeyEventScript Script = Owner.AddComponent<KeyEventScript>();
        Script.Key = KeyCode.L;
        // The behaviour in DisableIfActive is enabled before activation and switched off right
        // after it, so the key press starts with it off and the test checks that it stays off.
        Script.DisableIfActive = new MonoBehaviour[] { Owner.AddComponent<LightLerpEventScript>() };
        Script.DisableIfActive[0].enabled = true;
        Script.OnKey = new ActiveDisableContainer { GoToInvertState = new List<GameObject> { Held } };
        Script.OnKeyDown = Container(0f, Down);
        Script.OnKeyUp = new ActiveDisableContainer();
        Owner.SetActive(true);
        Script.DisableIfActive[0].enabled = false;

        // The key is held through one frame, so both the key-down container and the held-key
        // inversion run: Down is activated with zero delay, and Held flips from inactive to
        // active.
        Input.HostSetKey(KeyCode.L, true);
        EngineHost.Step(1);
        Assert.True(Down.activeSelf);
        Assert.True(Held.activeSelf);
        Assert.False(Script.DisableIfActive[0].enabled);
        // OnKeyDown's lists are swapped after the call, so the key's release side undoes it next press.
        Assert.Contains(Down, Script.OnKeyDown.GoToDisable);
        Input.HostSetKey(KeyCode.L, false);
        EngineHost.Step(1);
        Input.HostSetKey(KeyCode.L, true);
        EngineHost.Step(1);
        Assert.False(Down.activeSelf);
        Assert.True(Lamp.enabled);
    }

    [Fact]
    public void LightLerpFadesToItsTargetsThenFiresOnDone()
    {
        GameObject Done = Inactive("Done");
        GameObject Owner = new GameObject("Owner");
        Light Lamp = Owner.AddComponent<Light>();
        Lamp.intensity = 0f;
        Owner.SetActive(false);
        LightLerpEventScript Script = Owner.AddComponent<LightLerpEventScript>();
        Script.TargetLight = Lamp;
        Script.LerpTime = 1f;
        Script.Targetintensity = 2f;
        Script.TargetColor = Color.red;
        Script.TargetFogColor = Color.blue;
        Script.TargetAmbientColor = Color.white;
        Script.OnDone = Container(0.25f, Done);
        RenderSettings.fogColor = Color.black;
        Owner.SetActive(true);

        // Thirty frames land near the middle of the one-second fade from 0 to 2, so intensity is
        // near 1, and fog is already switched on.
        EngineHost.Step(30);
        Assert.InRange(Lamp.intensity, 0.9f, 1.1f);
        Assert.True(RenderSettings.fog);
        // After the rest of the fade, the light and fog hold the exact targets and the script has
        // disabled itself. OnDone's 0.25 delay has not passed yet, so Done stays off until the
        // next 20 frames.
        EngineHost.Step(32);
        Assert.Equal(2f, Lamp.intensity);
        Assert.Equal(Color.red, Lamp.color);
        Assert.Equal(Color.blue, RenderSettings.fogColor);
        Assert.False(Script.enabled);
        Assert.False(Done.activeSelf);
        EngineHost.Step(20);
        Assert.True(Done.activeSelf);
    }

    [Fact]
    public void SoundEventsPlayTheirClips()
    {
        AudioClip Clip = new AudioClip { length = 2f };
        GameObject Owner = new GameObject("Owner");
        Owner.SetActive(false);
        AudioSource Source = Owner.AddComponent<AudioSource>();
        PlaySoundEventScript Script = Owner.AddComponent<PlaySoundEventScript>();
        Script.Source = Source;
        Script.Audio = Clip;
        RandomPlaySoundEventScript Random = Owner.AddComponent<RandomPlaySoundEventScript>();
        Random.Audios = new[] { Clip };
        Owner.SetActive(true);
        EngineHost.Step(10);

        // The script disables itself once started, and the sound goes on.
        Assert.False(Script.enabled);
        Assert.True(Source.isPlaying);
        // The random script plays through an AudioSource other than the owner's Source, so every
        // source in the scene is searched for another one playing the same clip.
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), S => S != Source && S.isPlaying && S.clip == Clip);
    }

    [Fact]
    public void TooCloseObjectsAreDisabledInTheirGroup()
    {
        DisableTooCloseObjects[] Objects = new DisableTooCloseObjects[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject Owner = new GameObject("Torch" + i);
            // x = i*i + 2*i puts the torches at 0, 3 and 8, with gaps of 3 between the first pair
            // and 5 between the second.
            Owner.transform.position = new Vector3(i * i + 2 * i, 0, 0);
            Owner.SetActive(false);
            Objects[i] = Owner.AddComponent<DisableTooCloseObjects>();
            Objects[i].ContainerName = "Torches";
            Objects[i].AudioToChange = Owner.AddComponent<AudioSource>();
            Owner.SetActive(true);
        }

        // Each torch is enabled in turn. Only the second, 3 from the first, loses its sound, while
        // the third, 5 from its nearest neighbour, keeps it, so in this group 3 counts as too
        // close and 5 does not.
        Assert.True(Objects[0].AudioToChange.enabled);
        Assert.False(Objects[1].AudioToChange.enabled);
        Assert.True(Objects[2].AudioToChange.enabled);
        // The first goes: the second, enabled again, now keeps its sound.
        Objects[0].gameObject.SetActive(false);
        Objects[1].gameObject.SetActive(false);
        Objects[1].gameObject.SetActive(true);
        Assert.True(Objects[1].AudioToChange.enabled);
        Objects[1].gameObject.SetActive(false);
        Objects[2].gameObject.SetActive(false);
    }
}
