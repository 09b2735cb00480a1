/*
 * Sets up the local multiplayer menu. On Start it writes the current track title, shows the
 * grand-prix object that matches the active scene, and resets each player slot's display car, name
 * text and steering icons. When MenuData asks for it, Start also reapplies saved players and
 * weather or goes straight to a race. Update eases each slot's steering arrows toward the matching
 * player's stick orientation. The public methods retitle the track and toggle driver names, and
 * all of this relies on MenuMain.I and BaseInfo.I being ready by Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuLocal : MonoBehaviour
{
    private static MenuLocal instance;
    public static MenuLocal I
    {
        get
        {
            if (instance == null)
            {
                instance = new MenuLocal();
            }
            return instance;
        }        
    }

    // Use this for initialization
    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // scene anim hack for local
        TrackCapsule track = BaseInfo.I.CurrentTrackInfo();

        MenuMain.I.TrackName.GetComponent<Text>().text = track.GrandPrixName + " · " + track.Name;

        // Both objects are hidden first so that at most one ends up active; a scene that matches
        // neither name leaves both hidden.
        MenuMain.I.GP_Oran.SetActive(false);
        MenuMain.I.GP_Rabat.SetActive(false);

        if (SceneManager.GetActiveScene().name == "hippodrome")
        {
            MenuMain.I.GP_Oran.SetActive(true);
        }
        else if (SceneManager.GetActiveScene().name == "desert city")
        {
            MenuMain.I.GP_Rabat.SetActive(true);
        }
        
        int i = 0;
        foreach (var slot in PlayerSlots)
        {
            slot.DisplayCar.SetActive(true);
            slot.Arrows.gameObject.SetActive(false);

            // Slot i takes its mesh from UnlitCars[i], so UnlitCars needs at least as many entries
            // as PlayerSlots, or this index throws.
            slot.DisplayCar.GetComponent<MeshFilter>().sharedMesh = MenuMain.I.UnlitCars[i].GetComponent<MeshFilter>().sharedMesh;

            // clear the name text
            slot.DriverTeamNames.text = string.Empty;
            slot.SteeringModeThumbstick.gameObject.SetActive(false);
            slot.SteeringModeArrows.gameObject.SetActive(false);
            
            i++;
        }

        if(MenuData.LoadFromData)
        {
            // DelayLoad calls UpdatePlayersOnLoad one frame later. On the LoadToRace path it is
            // also called at once just below, so it runs twice there.
            StartCoroutine(DelayLoad());

            MenuMain.I.SetWeather();

            if (MenuData.LoadToRace)
            {
                MenuMain.I.UpdatePlayersOnLoad();
                MenuMain.I.LoadToRace();
            }
        }
    }

    IEnumerator DelayLoad()
    {
        // allow info screen to clear player first time
        yield return null;
        MenuMain.I.UpdatePlayersOnLoad();
    }

    void Update()
    {
        for (int i = 0; i < MenuMain.I.ListPlayers.Count; i++)
        {
            // A lerp factor of 10·deltaTime covers about a sixth of the remaining rotation per
            // frame at 60 fps (10/60), so the arrows slow as they near the target. PlayerSlots
            // must have at least as many entries as ListPlayers.
            PlayerSlots[i].SteeringModeArrows.localRotation = Quaternion.Lerp(PlayerSlots[i].SteeringModeArrows.localRotation, MenuMain.I.ListPlayers[i].stickDisplayOrientation, 10f * Time.deltaTime);
        }
    }

    public void UpdateTrackTitle()
    {
        var track = BaseInfo.I.CurrentTrackInfo();

        MenuMain.I.TrackName.GetComponent<Text>().text = track.GrandPrixName + " · " + track.Name;
    }

    public void ShowDriverNames()
    {
        foreach (var slot in PlayerSlots)
        {
            // Toggling the Text component only shows or hides the names; their contents, cleared
            // in Start, stay as they are.
            slot.DriverTeamNames.enabled = true;
        }
    }

    public void HideDriverNames()
    {
        foreach (var slot in PlayerSlots)
        {
            slot.DriverTeamNames.enabled = false;
        }
    }

    public Camera MenuCamera;

    public List<UIPlayerSlot> PlayerSlots = new List<UIPlayerSlot>();
}
