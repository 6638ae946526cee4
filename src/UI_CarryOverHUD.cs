/*
 * Shows the build and engine version plus live client FPS, ping, RPC ping and server FPS as
 * color-coded text, refreshing every frame and surviving scene loads. The client figures are read
 * from Player.instance and server FPS from a networked value on GameMultiplayerManager.instance.
 * One shared color field is rewritten before each line is formatted.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;

public class UI_CarryOverHUD : NetworkBehaviour
{
	[Header("References")]
	[SerializeField] private TextMeshProUGUI versionT;
	[SerializeField] private TextMeshProUGUI fpsT;
	[SerializeField] private TextMeshProUGUI serverFPST;
	[SerializeField] private TextMeshProUGUI pingT;
	[SerializeField] private TextMeshProUGUI rpcPingT;
	
	[SerializeField] private string versionExtra;
	
	private string color = "";

	private void Start()
	{
		// Keeps this HUD alive across scene changes, so the version text set just below is written
		// only once.
		DontDestroyOnLoad(this);
		versionT.text = $"{Application.version} [{Application.unityVersion} - {versionExtra}]";
	}

	private void Update()
	{
		if (Player.instance != null)
		{
			float fps = Player.instance.fps;
			// Client FPS bands: 30 or below is red, above 30 and below 60 is yellow, 60 and up is
			// green; for example, 45 gives yellow.
			if (fps <= 30)
				color = Pointers.redHex;
			else if (fps > 30 && fps < 60)
				color = Pointers.yellowHex;
			else if (fps >= 60)
				color = Pointers.greenHex;
			fpsT.text = $"FPS: <color={color}>{fps}</color>";
			
			float ping = Player.instance.ping;
			// Ping bands run the other way, where lower is better: up to 100 is green, up to 200
			// is yellow, above 200 is red.
			if (ping <= 100)
				color = Pointers.greenHex;
			else if (ping > 100 && ping <= 200)
				color = Pointers.yellowHex;
			else if (ping > 200)
				color = Pointers.redHex;
			pingT.text = $"Ping: <color={color}>{ping}</color>ms";
			
			// RPC ping is rounded before banding, so 100.4 becomes 100 and shows green.
			float rpcPing = Mathf.Round(Player.instance.rpcPing);
			if (rpcPing <= 100)
				color = Pointers.greenHex;
			else if (rpcPing > 100 && rpcPing <= 200)
				color = Pointers.yellowHex;
			else if (rpcPing > 200)
				color = Pointers.redHex;
			rpcPingT.text = $"RPC Ping: <color={color}>{rpcPing}</color>ms";
		}
		
		if (GameMultiplayerManager.instance != null)
		{
			float serverFps = GameMultiplayerManager.instance.serverFps.Value;
			// Server bands put green at 55 rather than 60, against the fixed /60 shown in the
			// text.
			if (serverFps <= 30)
				color = Pointers.redHex;
			else if (serverFps > 30 && serverFps < 55)
				color = Pointers.yellowHex;
			else if (serverFps >= 55)
				color = Pointers.greenHex;
			serverFPST.text = $"Server FPS: <color={color}>{serverFps}</color>/60";
		} else
		{
			serverFPST.text = $"Server FPS: Not currently in a game.";
		}
    }
}
