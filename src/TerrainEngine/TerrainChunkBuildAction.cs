/*
 * A base action for chunk builds that adds a done callback, hiding the base's field via new, and a
 * flag recording whether events fired.
 */
using TerrainEngine;
using UnityEngine;

namespace TerrainEngine
{
	public class TerrainChunkBuildAction:IAction
	{
		public new ActionDoneCallback OnActionEvent;
		public bool HasCalledEvents;
		public TerrainChunkBuildAction() : base()
		{
		}
		public override void Clear()
		{
			HasCalledEvents = false;
			OnActionEvent = null;
		}
	}
}
