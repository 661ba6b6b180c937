/*
 * Carries the outcome of a Steam UGC query to event handlers: the list of workshop items, a
 * success flag and the raw completion struct. All three are set once in the constructor and are
 * read-only outside the class.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Steamworks;
using Brivenex.Data;

namespace Brivenex.Steam
{
    public class UgcQueryCompletedEventArgs : EventArgs
    {
        public UgcQueryCompletedEventArgs(List<SteamWorkshopItem> items, bool success, SteamUGCQueryCompleted_t result)
        {
            Items = items;
            Success = success;
            Result = result;
        }

        public List<SteamWorkshopItem> Items
        {
            get; private set;
        }

        public Boolean Success
        {
            get; private set;
        }

        public SteamUGCQueryCompleted_t Result
        {
            get; private set;
        }
    }
}
