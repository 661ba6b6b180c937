/*
 * Weather kinds; CLEAR is 0, then light and heavy rain and snow.
 */
using UnityEngine;

namespace Brivenex.Weather
{
    public enum WeatherTypes
    {
        CLEAR,
        LIGHT_RAIN,
        HEAVY_RAIN,
        LIGHT_SNOW,
        HEAVY_SNOW
    }
}
