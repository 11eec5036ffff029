/*
 * A min-event action that forces fog color, wind, rain and clouds through SkyManager and
 * WeatherManager. Its settings come from XML attributes. Nothing happens on a dedicated server.
 */
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

public class MinEventActionChangeWeather : MinEventActionRemoveBuff
{
    /// <summary>
    /// These defaults mean "not set". Execute ignores an empty fogColor, a windForce of 0 or less,
    /// and rain or clouds of -1 or less.
    /// </summary>
    private string fogColor = "";
    private float windForce = 0f;
    private float rain = -1f;
    private float clouds = -1f;

    public override void Execute(MinEventParams _params)
    {
        if (GameManager.IsDedicatedServer)
            return;

        // fogColor is either "clear" for grey or three comma-separated invariant-culture floats,
        // such as "0.2,0.3,0.4", read as red, green and blue.
        string[] aFogColor = fogColor.Split(',');
        if (fogColor.Trim().Length > 0)
        {
            if (fogColor == "clear")
                SkyManager.SetFogDebugColor(Color.grey);
            else
                SkyManager.SetFogDebugColor(new Color(float.Parse(aFogColor[0], CultureInfo.InvariantCulture), float.Parse(aFogColor[1], CultureInfo.InvariantCulture), float.Parse(aFogColor[2], CultureInfo.InvariantCulture)));
        }
        if (windForce > 0)
            WeatherManager.forceWind = Mathf.Clamp(windForce, -1f, 200f);
        if (rain > -1f)
            WeatherManager.forceRain = Mathf.Clamp(rain, -1f, 1f);
        if (clouds > -1f)
            WeatherManager.forceClouds = Mathf.Clamp(clouds, -1f, 1f);
    }

    public override bool ParseXmlAttribute(XAttribute _attribute)
    {
        // The base class handles its own attributes first. Those names never reach the checks
        // below.
        if (base.ParseXmlAttribute(_attribute))
            return true;

        XName name = _attribute.Name;
        if (name == "fogColor") { this.fogColor = _attribute.Value; return true; }
        else if (name == "windForce") { this.windForce = float.Parse(_attribute.Value, CultureInfo.InvariantCulture); return true; }
        else if (name == "rain") { this.rain = float.Parse(_attribute.Value, CultureInfo.InvariantCulture); return true; }
        else if (name == "clouds") { this.clouds = float.Parse(_attribute.Value, CultureInfo.InvariantCulture); return true; }

        return false;
    }
}
