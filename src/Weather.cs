/*
 * Weather enums; only WeatherSetting adds random, whose ordinal is 3.
 */
using UnityEngine;

public enum WeatherType {
    clear,
    lightRain,
    heavyRain
}

public enum WeatherSetting
{
    clear,
    lightRain,
    heavyRain,
    random
}

public enum WeatherState
{
    clear,
    lightRain,
    heavyRain
}
