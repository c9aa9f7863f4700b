/*
 * Runs a two-player game's networking on Unity's legacy network layer: it hosts or finds games
 * through the master server, draws an in-game chat window, and passes game actions between the two
 * sides as RPCs that call into GameCtrl on the receiving side. create() makes the one instance
 * with a NetworkView and keeps it across scene loads, and init() then sets port and name and may
 * start a server. Update re-registers an idle host, polls the host list for refreshHosts, and on
 * the backquote key sends every entity's packed state for a desync check. Random rolls go through
 * range so both sides draw the same values in the same order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class NetworkCtrl : MonoBehaviour {
	public const string gameType = "RoKGameOfAwesome";
	/// <summary>
	/// The single instance set by create and cleared by destroy; static helpers such as range send
	/// their RPCs through it.
	/// </summary>
	public static NetworkCtrl me;
	public int port;
	public string gameName;
	/// <summary>
	/// True while a host-list request is waiting for an answer; while set, refreshHosts ignores new
	/// requests.
	/// </summary>
	bool polling;
	/// <summary>
	/// Set by startGame and cleared on disconnect; while true a server refuses new players, stops
	/// re-registering, and stopServer does not disconnect.
	/// </summary>
	bool connected;
	/// <summary>
	/// Callback passed to refreshHosts, called once when polling ends.
	/// </summary>
	Action<HostData[]> hostsCB;
	private HostData[] hosts;
	/// <summary>
	/// Time the host-list request was sent; polling gives up 3 seconds after it.
	/// </summary>
	private float pollTime;
	
	/// <summary>
	/// One chat line; fadeTime is when it arrived, and drawChat fades it from 10 to 14 seconds
	/// after that.
	/// </summary>
	private class Message{
		public float fadeTime;
		public string user;
		public string message;
	}
	
	//chatting vars
	
	int windowW;
	/// <summary>
	/// Set in Start from the screen size.
	/// </summary>
	int windowH;
	/// <summary>
	/// Y position of the text field and Send button inside the window, 90 px above its bottom; it
	/// also bounds the height of the message area.
	/// </summary>
	int chatbar;
	Rect chatWindow;
	GUISkin skin;
	Vector2 scrollPosition;
	List<Message> messages;
	GUIStyle box;
	/// <summary>
	/// Total height of the messages drawn in the last frame (each box height plus 2); used as the
	/// scroll content height and by sendMessage to decide on auto-scroll.
	/// </summary>
	int offset;
	/// <summary>
	/// Time the T key focused the chat field; for 0.1 s after it the field is emptied so the T
	/// typed by that key press is dropped.
	/// </summary>
	float time;
	bool sent;
	GUIStyle scrollbar;
	/// <summary>
	/// Tint of the Show/Hide button: orange when a message arrives while chat is hidden, white
	/// again once it is opened.
	/// </summary>
	Color showBtnColor;
	/// <summary>
	/// Starts at -60 so the first Update check on a server passes at once.
	/// </summary>
	float lastRegTime = -60;
	
	bool chatOpen = true;
	string messageToSend = String.Empty;
	
	/// <summary>
	/// Returns the existing instance if there is one, so repeated calls make no second object.
	/// </summary>
	public static NetworkCtrl create(){
		
		if(me == null){
			GameObject go = new GameObject("NetCtrl");
			me = go.AddComponent<NetworkCtrl>();
			DontDestroyOnLoad(me);
			
			me.connected = false;
			// Every networkView.RPC call below goes through this NetworkView; state
			// synchronization is off since only RPCs carry data.
			me.gameObject.AddComponent<NetworkView>().stateSynchronization = NetworkStateSynchronization.Off;
		}
		
		return me;
	}
	
	public static void destroy(){
		if(me != null) Destroy(me.gameObject);
		me = null;
	}
	
	/// <summary>
	/// With serv true the server starts right away on port p; polling is reset either way.
	/// </summary>
	public void init(bool serv, int p, string name){
		port = p;
		gameName = name;
		
		polling = false;
		if(serv)
			startServer();
		
	}
	
	/// <summary>
	/// Sizes the chat window from the screen and pins it to the top right. Example: on 1280x720,
	/// windowW = 400, windowH = 257 (720 / 2.8 truncated) and chatbar = 167.
	/// </summary>
	void Start(){
		windowW =  (int) (Screen.width / 3.2f);
		windowH =  (int) (Screen.height / 2.8f);
		chatWindow = new Rect(Screen.width - windowW, 0, windowW, windowH);
		chatbar = windowH - 90;
		messages = new List<Message>();
	
		scrollPosition = new Vector2(0,0);
		
		box = new GUIStyle();
        box.normal.background = (Texture2D) Resources.Load("Textures/parchment2");
        box.normal.background.wrapMode = TextureWrapMode.Repeat;   
        box.wordWrap = true;
        box.padding = new RectOffset(5,5,5,5);
        box.font = (Font) Resources.Load("Fonts/Apple Chancery");
		
		skin = new GUISkin();
		
		skin.box.wordWrap = true;
		skin.box.padding = new RectOffset (5,5,5,5);
		
		skin.textField.padding = new RectOffset(2,2,2,2);

        skin.textField.clipping = TextClipping.Clip;
		skin.textField.alignment = TextAnchor.MiddleLeft;
		skin.textField.normal.background = (Texture2D) Resources.Load("Textures/chat");
		skin.font = (Font) Resources.Load("Fonts/Apple Chancery");
		skin.textField.wordWrap = true;
		
		skin.button.normal.background = (Texture2D) Resources.Load("Textures/chat");
		skin.button.alignment = TextAnchor.MiddleCenter;
		Texture2D tooltipbg = new Texture2D(1,1);
		tooltipbg.SetPixel(0,0,new Color(0,0,0,0.5f));
	
		skin.label.wordWrap = true;
		
		scrollbar = new GUIStyle();
		scrollbar.normal.background = (Texture2D) Resources.Load("Textures/scrollbar");
		
		scrollbar.border.top = scrollbar.border.bottom = 15;
		scrollbar.fixedWidth = 15;
		scrollbar.stretchHeight = true;
		
		skin.verticalScrollbar.normal.background = (Texture2D) Resources.Load("Textures/scrollbarback");
		skin.verticalScrollbar.fixedWidth = 15;
		skin.verticalScrollbarThumb.normal.background = (Texture2D) Resources.Load("Textures/scrollbar");
		skin.verticalScrollbarThumb.border.top = skin.verticalScrollbarThumb.border.bottom = 9;
		skin.verticalScrollbarThumb.fixedWidth = 15;
		skin.verticalScrollbarThumb.stretchHeight = true;
		
		showBtnColor = Color.white;
		chatOpen = true;
	}
	
	void Update(){
		// Re-registers with the master server at most once every 60 seconds while hosting with no
		// game running, e.g. registered at 5 s, again at the first frame after 65 s.
		if(Network.isServer && !connected && lastRegTime < Time.time - 60)
		{
			lastRegTime = Time.time;
			MasterServer.RegisterHost(gameType, gameName);
		}
		if(polling){
			hosts = MasterServer.PollHostList();
			// Polling ends as soon as any host appears or 3 seconds pass; the callback can then
			// get an empty array.
			if(hosts.Length != 0 || Time.time > pollTime + 3){
				polling = false;
				print("Found " + hosts.Length + " games");
				hostsCB(hosts);
			}
		}
		if(Input.GetKeyDown(KeyCode.BackQuote))
		{
			int i = 0;
			foreach(Entity e in GameCtrl.me.entities)
			{
				// The index is the entity's position in GameCtrl.me.entities; recvPing on the
				// other side looks up its own list with it, so both lists have to be in the same
				// order for the check to mean anything.
				networkView.RPC("recvPing", RPCMode.OthersBuffered, i++, packEntity(e), false);
			}
		}
	}
	
	void OnGUI(){
		GUI.skin = skin;
		// messages is null until Start; chat is drawn only while hosting or connected.
		if(messages != null && Network.peerType != NetworkPeerType.Disconnected)
			drawChat();
	}
	
	public void startServer(){
		Network.incomingPassword = String.Empty;
		Network.InitializeSecurity();
		// Allows one incoming connection and uses NAT when the machine has no public address.
		Network.InitializeServer(1, port, !Network.HavePublicAddress());
		MasterServer.RegisterHost(gameType, gameName);
		// The host is player 0.
		GameProperties.playernames[0] = GameProperties.username;
	}
	
	public void stopServer(){
		// Disconnects only when no game is running; the host is unregistered either way.
		if(!connected)
			Network.Disconnect();
		
		MasterServer.UnregisterHost();
	}
	
	//server client same stuff below!
	public void refreshHosts(Action<HostData[]> callback){
		// A call made while polling is ignored, so its callback never runs.
		if(!polling){
			MasterServer.ClearHostList();
			MasterServer.RequestHostList(gameType);
			polling = true;
			pollTime = Time.time;
			hostsCB = callback;
		}
	}
	
	/// <summary>
	/// Only a clean disconnect on a client returns to menu screen 0; every case shows the
	/// disconnect message in a running game and clears connected.
	/// </summary>
	void OnDisconnectedFromServer(NetworkDisconnection info){
		if(Network.isServer)
			print("Local server connection disconnected");
		else if(info == NetworkDisconnection.LostConnection)
			print("Lost connection to the server");
		else {
			print("Successfully disconnected from the server");
			if(MainMenuScript.me != null)
			    MainMenuScript.me.goTo(0);
		}
		if(GameCtrl.me != null)
			GameCtrl.me.msg.showDisconnected();
		connected = false;
	}
	
	void OnServerInitialized(){
		print("Server initialized and ready");
		messages = new List<Message>();
	}
	
	void OnMasterServerEvent(MasterServerEvent msEvent){
		if(msEvent == MasterServerEvent.RegistrationSucceeded)
			print("Server registered");
	}
	
	void OnPlayerConnected(NetworkPlayer player){
		// During a running game any further player is closed out at once.
		if(connected)
		{
			print("refusing second join attmpt");
			Network.CloseConnection(player, true);
			return;
		}
		Lobby.connected = true;
		// The host's name goes out as player 0, buffered for late joiners; getPlayerName makes the
		// joiner answer with its own name as player 1.
		networkView.RPC("setPlayerName", RPCMode.AllBuffered, 0, GameProperties.username);
		networkView.RPC("getPlayerName", RPCMode.OthersBuffered);
		MainMenuScript.me.goTo(10);
	}
	
	void OnPlayerDisconnected(NetworkPlayer player){
		// Clears the lobby flag, the game flag and the chat history.
		Lobby.connected = false;
		connected = false;
		if(GameCtrl.me != null)
			GameCtrl.me.msg.showDisconnected();			
		messages = new List<Message>();
	}
	
	/// <summary>
	/// Resets chat and takes port and name from the host entry; returns true only when
	/// Network.Connect reports NoError.
	/// </summary>
	public bool Connect(HostData host){
		messages = new List<Message>();
		gameName = host.gameName;
		port = host.port;
		return Network.Connect(host) == NetworkConnectionError.NoError;
	}
	
	public void drawChat(){
		// Slides the window 10 px per OnGUI call; closed, it rests at y = -(windowH - 45), leaving
		// the 45 px strip with the Show button on screen (y = -212 for windowH 257).
		if(chatOpen && chatWindow.y < 0)
			chatWindow.y = Mathf.Min(chatWindow.y + 10, 0);
		else if(!chatOpen && chatWindow.y > -(windowH - 45))
			chatWindow.y = Mathf.Max(chatWindow.y - 10, -(windowH - 45));
		//make camera not rotate if mouse is hovering over chat box
		if(MainMenuScript.me == null)
		{
			// Mouse coordinates count from the bottom and GUI coordinates from the top, so y is
			// flipped before the hit test.
			if(chatWindow.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y))) 
				GameCtrl.me.cam.freezeMouseScroll = true;
			else
				GameCtrl.me.cam.freezeMouseScroll = false;
		}
		GUI.BeginGroup(chatWindow);
		
		GUI.color = new Color(0.7f,0.7f,0.7f,0.8f);
		// The backdrop stops 45 px above the window's bottom, where the Show/Hide button sits.
		GUI.Box(new Rect(0,0, windowW, windowH-45), String.Empty, box);
		
		GUI.color = Color.white;
		
		//send chat on enter if focused && chat open
		if(Event.current.Equals(Event.KeyboardEvent("return")) && GUI.GetNameOfFocusedControl() == "chatbox" && chatOpen)
		{
			networkView.RPC("sendMessage", RPCMode.All, GameProperties.username, messageToSend);
			messageToSend = String.Empty;
		}
		
		// The name lets focus checks and FocusControl("chatbox") find this field.
		GUI.SetNextControlName("chatbox");
		
		messageToSend = GUI.TextField(new Rect(5, chatbar, windowW - 105, 40), messageToSend);
		if(GUI.Button(new Rect(windowW - 95, chatbar, 90, 40), "Send") && chatOpen )
        {
        	networkView.RPC("sendMessage", RPCMode.All, GameProperties.username, messageToSend);
            messageToSend = String.Empty;
        }
        
        GUI.SetNextControlName("scrollview");
		// Content height is at least the visible height chatbar - 7 and otherwise last frame's
		// offset.
		scrollPosition = GUI.BeginScrollView(new Rect(5,5,windowW - 10,chatbar-7),scrollPosition, new Rect(0,0, windowW-30,Mathf.Max(chatbar - 7,offset)), false, false);
		
		//switch to remove white scrollbar
		if(GUI.GetNameOfFocusedControl() != "chatbox"){
			skin.verticalScrollbar.fixedWidth = 0;
			skin.verticalScrollbarThumb.fixedWidth = 0;
		}
		else {
			skin.verticalScrollbar.fixedWidth = 15;
			skin.verticalScrollbarThumb.fixedWidth = 15;
		}
		
		//draw stuff here
		int moffset = 0;
		GUIContent content;
		// When last frame's content was shorter than chatbar, the messages are measured to
		// bottom-align them. Example: chatbar 167 and two 30 px messages give moffset 64, placing
		// them at 103 and 135; if they measure taller than chatbar, moffset goes back to 0 and
		// they stack from the top.
		if(offset < chatbar)
		{
			foreach(Message m in messages)
			{
				content = new GUIContent(m.user + ": " + m.message);
				moffset += (int) box.CalcHeight(content, windowW - 30) + 2;
			}
			if(moffset > chatbar) moffset = 0;
		}
		offset = 0;
		foreach(Message m in messages)
		{
			int position;
			if(moffset > 0)
			    position = chatbar + offset - moffset;
			else position = offset;
			
			//fade out messages if > 10 sec ago message was sent
			if(Time.time - m.fadeTime > 10 && GUI.GetNameOfFocusedControl() != "chatbox")
				GUI.color = new Color(1,1,1,Mathf.Max(((4 - (Time.time - m.fadeTime - 10)) / 4f),0));
			content = new GUIContent(m.user + ": " + m.message);
			GUI.Box(new Rect(0, position, windowW - 30, box.CalcHeight(content, windowW - 30)), content);
        	
        	// Adds the same height plus 2 as the measuring loop, so after the loop offset is the
        	// full content height for the next frame.
        	offset += (int) box.CalcHeight(content, windowW - 30) + 2;
        	GUI.color = Color.white;
		}
		
		GUI.EndScrollView();

        // T focuses the chat field only while the window is open.
        if (Input.GetKeyDown(KeyCode.T) && chatOpen) { 
            GUI.FocusControl("chatbox"); 
            time = Time.time;
        }

        if (Time.time - time < 0.1f)
        {
            messageToSend = String.Empty;
        }

        if (sent) { GUI.FocusControl(String.Empty); sent = false; }
        
        GUI.color = showBtnColor;
        
        if(GUI.Button(new Rect(windowW - 95, windowH - 40, 90, 40), chatOpen ? "Hide" : "Show"))
        {
        	toggleChat();
        }
        
        GUI.color = Color.white;
		
        GUI.EndGroup();
        
        GUI.SetNextControlName(String.Empty);
	}
	
	/// <summary>
	/// The button tint returns to white only when the chat opens.
	/// </summary>
	public void toggleChat()
	{
		chatOpen = !chatOpen;
		if(chatOpen) showBtnColor = Color.white;
	}
	
	[RPC]
	public void sendMessage(string user, string msg)
	{
		// Blank or whitespace-only messages are not added; when the blank message came from the
		// local user's name, focus leaves the field.
		msg = msg.Trim();
		if(msg != String.Empty)
		{
		 	Message message = new Message();
		 	message.user = user;
		 	message.message = msg;
		 	message.fadeTime = Time.time;
		 	GUIContent content = new GUIContent(user + ": " + msg);
		 	// Scrolls down by the new line's height when the content still fits the view or the
		 	// view sits at its bottom, e.g. offset 300 and chatbar 167 give bottom 140; otherwise
		 	// the reader's position is kept.
		 	if(offset < chatbar - 7 || (int) scrollPosition.y == offset - (chatbar - 7))
			 scrollPosition.y += box.CalcHeight(content, windowW - 30) + 2;
		 	messages.Add(message);
		 	if(!chatOpen) showBtnColor = new Color(1,0.7f,0,1);
	    }
	    else if(user == GameProperties.username)
	    {
	    	GUI.FocusControl(String.Empty);
	    }
	}
	
	//netcode
	
	public static string serialize(object o)
	{
		// Turns an object into Base64 text through BinaryFormatter; deserialize reverses it.
		BinaryFormatter bf = new BinaryFormatter();
		using (var ms = new MemoryStream())
		{
			bf.Serialize(ms, o);
			return Convert.ToBase64String(ms.GetBuffer());
		}
	}
	
	public static object deserialize(string s)
	{
		BinaryFormatter bf = new BinaryFormatter();
		using (var ms = new MemoryStream(Convert.FromBase64String(s)))
		{
			return bf.Deserialize(ms);
		}
	}
	
	/// <summary>
	/// Layout: present flag, then position, player as sbyte, unit flag; a unit adds class byte,
	/// illusion flag and fatherID for illusions; a structure adds structure ID and dir; the
	/// entity's own save follows. EntityToString reads the same order, so both have to change
	/// together.
	/// </summary>
	byte[] packEntity(Entity e)
	{
		BinaryWriter bw = new BinaryWriter(new MemoryStream());
		bw.Write(e != null);
		if(e != null)
		{
			bw.Write(e.p);
			bw.Write((sbyte)e.player);
			bw.Write(e is Unit);
			if(e is Unit)
			{
				bw.Write((byte)(e as Unit).classID);
				bw.Write(e is Illusion);
				if(e is Illusion) bw.Write((e as Illusion).fatherID);
			}
			else
			{
				bw.Write((int)(e as Structure).structureID);
				bw.Write((e as Structure).dir);
			}
			e.save(bw, true);
		}
		// Copies only the bytes written, since the stream's buffer can be larger than Position.
		byte[] dat = new byte[bw.BaseStream.Position];
		Array.Copy((bw.BaseStream as MemoryStream).GetBuffer(), dat, dat.Length);
		return dat;
	}
	
	/// <summary>
	/// Marks the game as running on both sides; a client takes map size and terrain factor from the
	/// host, and both take the same seed. Both players are set as non-AI before menu screen 4 loads
	/// the level.
	/// </summary>
	[RPC]
	public void startGame(int seed, int mapsize, float terrainFactor, bool FoW, int distributionType)
	{
		connected = true;
		if(Network.isClient)
		{
			print("joined game " + gameName + " successfully");
			GameProperties.mapsize = mapsize;
			GameProperties.terrainFactor = terrainFactor;
		}
		else if(Network.isServer)
		{
			print("hosting game " + gameName + " successfully");
		}
		GameProperties.seed = seed;
		
		MainMenuScript m = MainMenuScript.me;
		GameProperties.loadGame = false;
		GameProperties.isAi = new bool[2];
		GameProperties.networked = true;
		GameProperties.fog = FoW;
        GameProperties.distributionType = distributionType;
		m.goTo(4);
		GameObject.Find("4_Play").GetComponent<LevelLoader>().load();
	}
	
	[RPC]
	public void createUnit(int classID, int player, int x, int y)
	{
		GameCtrl.me.units.CreateUnit((UnitClass)classID, player, new Point(x, y));
	}
	
	[RPC]
	public void moveUnit(int unitID, int x, int y)
	{
		Unit u = GameCtrl.me.units.getUnit(unitID);
		// An unknown unit ID is logged and the move dropped.
		if(u == null) { print ("unit is null"); return; }
		u.Move(new Point(x, y));
	}
	
	[RPC]
	public void attack(int attacker, int target, bool retaliation, float reduction)
	{
		// IDs index GameCtrl.me.entities directly.
		Unit u = GameCtrl.me.entities[attacker] as Unit;
		Entity e = GameCtrl.me.entities[target];
		u.attack(e, retaliation, reduction, true);
	}
	
	[RPC]
	public void takeDamage(int attacker, int target, int amount, bool magic, bool puredamage, bool fromSoulLink)
	{
		Entity dealer = GameCtrl.me.entities[attacker];
		Entity taker = GameCtrl.me.entities[target];
		taker.takeDamage(amount, magic, puredamage, dealer, fromSoulLink);
	}
	
	[RPC]
	public void modStats(int health, int mana, int AP, int entityID)
	{
		Entity e = GameCtrl.me.entities[entityID];
		e.curHealth += health;
		if(e is Unit)
		{
			(e as Unit).curMana += mana;
			(e as Unit).curAxnPoints += AP;
		}
	}
	
	[RPC]
	public void modGold(int player, int gold)
	{
		GameCtrl.me.NeedGold(player, gold);
	}
	
	[RPC]
	public void synchStats(int health, int mana, int AP, int entityID)
	{
		Entity e = GameCtrl.me.entities[entityID];
		e.curHealth = health;
		if(e is Unit)
		{
			(e as Unit).curMana = mana;
			(e as Unit).curAxnPoints = AP;
		}
	}
	
	[RPC]
	public void synchAllStats(int health, int maxHealth, int mana, int maxMana, int ap, int maxAP, int armor, int manaregen, int sight, int level, int xp, int maxXp, int bp, float xpMultiplier, int attackDamage, int spell1lvl, int spell2lvl, int spell3lvl, int spell4lvl, int spell1cd, int spell2cd, int spell3cd, int spell4cd, int entityID)
	{
		// Overwrites every listed stat; the xp argument goes to curXp and maxXp to xp.
		Entity e = GameCtrl.me.entities[entityID];
		e.curHealth = health;
		e.health = maxHealth;
		e.armor = armor;
		e.changeSight(sight, false);
		if(e is Unit)
		{
			Unit u = e as Unit;
			u.curMana = mana;
			u.mana = maxMana;
			u.curAxnPoints = ap;
			u.axnPoints = maxAP;
			u.manaRegen = manaregen;
			u.level = level;
			u.xp = maxXp;
			u.curXp = xp;
			u.bp = bp;
			u.xpMultiplier = xpMultiplier;
			u.attackDamage = attackDamage;
			
			u.spellLevels[0] = spell1lvl;
			u.spellLevels[1] = spell2lvl;
			u.spellLevels[2] = spell3lvl;
			u.spellLevels[3] = spell4lvl;
			
			u.spellCD[0] = spell1cd;
			u.spellCD[1] = spell2cd;
			u.spellCD[2] = spell3cd;
			u.spellCD[3] = spell4cd;
		}
		
	}
	
	[RPC]
	public void synchPos(int entityID, int curPi, int curPj, int fromPi, int fromPj, int goalPi, int goalPj, Vector3 actualPos)
	{
		// Acts only when the unit's tile differs from curPi/curPj; sight is removed before the
		// move and added after so the fog tracks the new tile.
		Unit u = GameCtrl.me.entities[entityID] as Unit;
		Point p = new Point(curPi, curPj);
		if(u.p != p)
		{
			u.removeSight();
			GameCtrl.me.units.setPosition(u, p);
			u.goal = new Point(goalPi, goalPj);
			u.resetMovement(true);
			u.transform.position = actualPos;
			u.addSight();
			// Under fog, a unit moving from a tile the active player sees to one it doesn't is
			// hidden, and the reverse shows it.
			if(GameProperties.fog && GameCtrl.me.map.isIlluminated(u.fromPt, GameCtrl.me.activePlayer) && !GameCtrl.me.map.isIlluminated(u.p, GameCtrl.me.activePlayer))
			{
				u.setVisible(false);
			}
			else if(GameProperties.fog && !GameCtrl.me.map.isIlluminated(u.fromPt, GameCtrl.me.activePlayer) && GameCtrl.me.map.isIlluminated(u.p, GameCtrl.me.activePlayer))
			{
				u.setVisible(true);
			}
		}
	}
	
	[RPC]
	public void castSpell(int caster, int req, int i, int j, int spell)
	{
		Point p = new Point(i, j);
		Entity u = GameCtrl.me.entities[caster];
		// req is a bit mask: ENTITY is tested first, then TILE, and SELF only when it is the exact
		// value.
		if((req & (int)RequestType.ENTITY) != 0)
			u.cast(p.index<Entity>(GameCtrl.me.selector.occupied), (Spells) spell);
		else if((req & (int)RequestType.TILE) != 0)
			u.cast(p.index<Tile>(GameCtrl.me.map.tilearray), (Spells) spell);
		else if(req == (int)RequestType.SELF)
			u.cast(u, (Spells) spell);
	}
	
	// Rolls that the side whose player acts made and handed on, in the order it made them.
	public Queue<int> rolls = new Queue<int>();
	
	/// <summary>
	/// True on the side whose player does not act now: it takes the acting side's rolls instead of its own.
	/// </summary>
	public static bool receiving { get { return GameProperties.networked && GameCtrl.me.activePlayer != GameCtrl.me.currentPlayer; } }
	
	/// <summary>
	/// A roll from min to max (excluded), made once on the side whose player acts and handed on to the other side,
	/// which takes the rolls handed on to it in order.
	/// </summary>
	public static int range(int min, int max)
	{
		// The receiving side ignores min and max and takes the next handed-on roll; Queue.Dequeue
		// throws on an empty queue, so the roll RPC has to arrive before the matching call.
		// Example: the acting side draws 3 then 5 from range(1, 7); the other side's next two
		// calls return 3 and 5.
		if(receiving) return me.rolls.Dequeue();
		int r = UnityEngine.Random.Range(min, max);
		// Sent unbuffered to the other side only.
		if(GameProperties.networked) me.networkView.RPC("roll", RPCMode.Others, r);
		return r;
	}
	
	[RPC]
	public void roll(int r)
	{
		rolls.Enqueue(r);
	}
	
	[RPC]
	public void requestCast(int caster, int spell)
	{
		Unit u = GameCtrl.me.entities[caster] as Unit;
		u.requestCast((Spells) spell);
	}
	
	[RPC]
	public void terramorph(int i, int j, float height, int caster)
	{
		Point p = new Point(i, j);
		Tile t = p.index<Tile>(GameCtrl.me.map.tilearray);
		Buff b;
		// A tile keeps one terramorph buff; casting again first takes back the previous amount,
		// e.g. an earlier +2 then +1 leaves the tile +1 above where it started.
		if(Abilities.hasBuff(t.buffs, Spells.terramorph, -1))
		{
			b = Abilities.getBuff(t.buffs, Spells.terramorph, -1);
			t.height -= b.val;
		}
		else
		{
			b = new Buff();
			b.spell = Spells.terramorph;
			b.caster = GameCtrl.me.units.getUnit(caster);
			t.buffs.Add(b);
		}
		b.val = height;
		t.height += height;
		t.recalculateTerrain();
		// Smooths the ring of hexes around the changed tile.
		foreach(Point p2 in Point.HexSurrounding(p, 1))
		{
			GameCtrl.me.map.SmoothHex(p2, 1);
		}
	}
	
	[RPC]
	public void teleport(int i, int j, int caster)
	{
		Unit caster1 = GameCtrl.me.units.getUnit(caster);
		Point p = new Point(i, j);
		// Only a Warlock caster teleports; the coroutine runs on this component.
		if(caster1 is Warlock)
			StartCoroutine((caster1 as Warlock).CastTeleportCoroutine(p));
	}
	
	[RPC]
	public void modSpellLevel(int unit, int spellIndex, int level)
	{
		Unit u = GameCtrl.me.entities[unit] as Unit;
		u.spellLevels[spellIndex] = level;
	}
	
	[RPC]
	public void modSpellCD(int unit, int spellIndex, int CD)
	{
		Unit u = GameCtrl.me.entities[unit] as Unit;
		u.spellCD[spellIndex] = CD;
	}
	
	[RPC]
	public void changeTurn()
	{
		GameCtrl.me.ChangeTurn();
	}
	
	[RPC]
	public void setPlayerName(int player, string name)
	{
		GameProperties.playernames[player] = name;
	}
	
	[RPC]
	public void getPlayerName()
	{
		// The joiner replies as player 1.
		networkView.RPC("setPlayerName", RPCMode.OthersBuffered, 1, GameProperties.username);
	}
	
	[RPC]
	public void placeRandomBuff(int i, int j, int spell)
	{
		Point p = new Point(i, j);
		Tile t = p.index<Tile>(GameCtrl.me.map.tilearray);
		Buff b = new Buff();
		b.spell = (Spells)spell;
		t.buffs.Add (b);
		// Places the marker model 0.2 above the tile's centre and parents it to the tile.
		GameObject go = (GameObject)Instantiate(Resources.Load("Models/RandomBuff"), GameCtrl.me.map.HexPosition3D(t.p, true) + Vector3.up * 0.2f, Quaternion.identity);
		go.name = "RB";
		go.transform.parent = t.transform;
		t.UpdateIllumination(GameCtrl.me.activePlayer, true);
	}
	
	[RPC]
	public void upgrade(int up, int i, int j, int player)
	{
		FortressUpgrades u = (FortressUpgrades) up;
		// A farm is built at (i, j); any other upgrade goes to that player's fortress and the
		// point is unused.
		if(u == FortressUpgrades.farm)
			GameCtrl.me.str.BuildFarm(player, new Point(i, j));
		else
			GameCtrl.me.str.fortress[player].Upgrade(u);
	}
	
	[RPC]
	public void buildWall(int i, int j, int di, int dj, int up, int player)
	{
		GameCtrl.me.str.fortress[player].BuildWall(new Point(i, j), new Point(di, dj), (FortressUpgrades) up);
	}
	
	[RPC]
	public void setHeal(int unit, bool val)
	{
		Unit u = GameCtrl.me.units.getUnit(unit);
		u.setHeal(val);
	}
	
	[RPC]
	public void setDefend(int unit, bool val)
	{
		Unit u = GameCtrl.me.units.getUnit(unit);
		u.setDefend(val);
	}
	
	[RPC]
	public void demolish(int str)
	{
		Entity s = GameCtrl.me.entities[str];
		if(s is Structure)
			(s as Structure).Demolish();
	}
	
	[RPC]
	public void recvPing(int id, byte[] dat, bool response)
	{
		Entity e = GameCtrl.me.entities[id];
		byte[] current = packEntity(e);
		if(!EntityCompare(dat, current))
		{
			Debug.LogError("desync entity " + id + ": " + (e == null ? "none here" : "Player " + e.player + " " + e.GetType()) + "\nMine:\n" + EntityToString(current) + "\nTheirs:\n" + EntityToString(dat));
		}
		if(!response)
			networkView.RPC("recvPing", RPCMode.OthersBuffered, id, current, true);
	}
	
	/// <summary>
	/// Prints the index of the first differing byte.
	/// </summary>
	static bool EntityCompare(byte[] a1, byte[] a2)
	{
		if(a1.Length != a2.Length) return false;
		for(int i = 0; i < a1.Length; i++)
			if(a1[i] != a2[i]) { print(i); return false; }
		return true;
	}
	
	/// <summary>
	/// Reads bytes in packEntity's order, letting the unit or structure type print its own tail.
	/// </summary>
	string EntityToString(byte[] b)
	{
		BinaryReader br = new BinaryReader(new MemoryStream(b));
		if(!br.ReadBoolean()) return "null";
		string s = "p=" + br.ReadPoint();
		s += ", player=" + br.ReadSByte();
		if(br.ReadBoolean())
		{
			s += ", " + EntityStats.name((UnitClass) br.ReadByte());
			if(br.ReadBoolean())
			{
				s += ", illusion, fatherID=" + br.ReadInt32();
			}
			Unit.print(br, ref s);
		}
		else
		{
			StructureType t = (StructureType) br.ReadInt32();
			s += ", " + EntityStats.name(t);
			s += ", dir=" + br.ReadPoint();
			if(t == StructureType.SiegeWalls) 
				SiegeWalls.print(br, ref s);
			else if(t == StructureType.Fortress) 
				Fortress.print(br, ref s);
			else
				Structure.print(br, ref s);
		}
		return s;
	}
}
