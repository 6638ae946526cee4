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
		DontDestroyOnLoad(this);
		versionT.text = $"{Application.version} [{Application.unityVersion} - {versionExtra}]";
	}

	private void Update()
	{
		if (Player.instance != null)
		{
			float fps = Player.instance.fps;
			if (fps <= 30)
				color = "#FF0000"; // Red
			else if (fps > 30 && fps < 60)
				color = "#FFFF00"; // Yellow
			else if (fps >= 60)
				color = "#00FF00"; // Green
			fpsT.text = $"FPS: <color={color}>{fps}</color>";
			
			float ping = Player.instance.ping;
			if (ping <= 100)
				color = "#00FF00"; // Green
			else if (ping > 100 && ping <= 200)
				color = "#FFFF00"; // Yellow
			else if (ping > 200)
				color = "#FF0000"; // Red
			pingT.text = $"Ping: <color={color}>{ping}</color>ms";
			
			float rpcPing = Mathf.Round(Player.instance.rpcPing);
			if (rpcPing <= 100)
				color = "#00FF00"; // Green
			else if (rpcPing > 100 && rpcPing <= 200)
				color = "#FFFF00"; // Yellow
			else if (rpcPing > 200)
				color = "#FF0000"; // Red
			rpcPingT.text = $"RPC Ping: <color={color}>{rpcPing}</color>ms";
		}
		
		if (GameMultiplayerManager.instance != null)
		{
			float serverFps = GameMultiplayerManager.instance.serverFps.Value;
			if (serverFps <= 30)
				color = "#FF0000"; // Red
			else if (serverFps > 30 && serverFps < 55)
				color = "#FFFF00"; // Yellow
			else if (serverFps >= 55)
				color = "#00FF00"; // Green
			serverFPST.text = $"Server FPS: <color={color}>{serverFps}</color>/60";
		} else
		{
			serverFPST.text = $"Server FPS: Not currently in a game.";
		}
    }
}
