/*
 * Walks the scene's sleeping roots and fills two of them: under the city root it adds the
 * construction and structure controllers with their containers, and from the character spawner it
 * clones the body template into an inactive NPC template. The clone copies the template as it
 * stands at that moment, so anything added to it earlier also appears in the NPC.
 */
using System.Collections.Generic;
using Brivenex.City;
using Brivenex.City.Structure;
using Brivenex.Customization;
using UnityEngine;
using Construction = Brivenex.City.Construction.Construction;

/// <summary>
/// The city's construction part: the construction controller with its site and builder
/// containers, the structure controller with its container, and the NPC character template the
/// builders are dressed from.
/// </summary>
public static class SceneConstruction
{
    public static void Build(List<GameObject> Roots)
    {
        foreach (GameObject Root in Roots)
        {
            if (Root.GetComponent<CityControl>() != null)
            {
                GameObject Node = Child("Construction", Root);
                Construction Construction = Node.AddComponent<Construction>();
                Construction.ConstructionSiteContainer = Child("ConstructionSites", Node).transform;
                Construction.BuildTeam = new Brivenex.BuildTeam.BuildTeam { Container = Child("BuildTeam", Node).transform };
                Node = Child("StructureControl", Root);
                Node.AddComponent<StructureControl>().Container = Child("Structures", Node).transform;
            }
            CharacterSpawner Spawner = Root.GetComponent<CharacterSpawner>();
            // The null check stops a second Build from cloning the template again.
            if (Spawner != null && Spawner.NPC_Container == null)
            {
                GameObject Npc = Object.Instantiate(Spawner.Container.gameObject, Root.transform);
                Npc.name = "NPC";
                Npc.SetActive(false);
                Spawner.NPC_Container = Npc.GetComponent<Container>();
            }
        }
    }

    /// <summary>
    /// Unlike GameScene.Node, this neither deactivates the object nor registers it as a root, so it
    /// wakes with its parent.
    /// </summary>
    static GameObject Child(string Name, GameObject Parent)
    {
        GameObject Go = new GameObject(Name);
        Go.transform.SetParent(Parent.transform, false);
        return Go;
    }
}
