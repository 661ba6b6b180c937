/*
 * Serializable data for one traffic light: its status, a duration, and the light object that
 * SetState shows or hides, ignoring a missing object.
 */
using System;
using UnityEngine;

namespace Brivenex.City.Traffic
{
    [Serializable]
    public class TrafficLight
    {
        [SerializeField] public TrafficLightStatus Status;
        [SerializeField] public float Duration;
        [SerializeField] public GameObject Light;

        public void SetState(bool state)
        {
            if(Light != null)
            {
                Light.SetActive(state);
            }
        }
    }
}
