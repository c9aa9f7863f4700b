// Stand-in for the Unity engine: plain value and enum types (keys, GUI styles, network values).
using System;

namespace UnityEngine
{
    /// Key names and numbers as in Unity (letters are their lower-case character codes).
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        Comma = 44, Minus = 45, Period = 46, Slash = 47, Equals = 61, BackQuote = 96,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public enum WrapMode { Default = 0, Once = 1, Loop = 2, ClampForever = 8 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum CursorMode { Auto, ForceSoftware }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }
    public enum ScreenOrientation { Unknown = 0, LandscapeLeft = 3 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum AudioType { UNKNOWN = 0, OGGVORBIS = 14 }
    public enum RPCMode { Server = 0, Others = 1, All = 2, OthersBuffered = 5, AllBuffered = 6 }
    public enum NetworkConnectionError { CreateSocketOrThreadFailure = -1, NoError = 0, ConnectionFailed = 15 }
    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 21 }
    public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
    public enum NetworkStateSynchronization { Off, ReliableDeltaCompressed, Unreliable }
    public enum MasterServerEvent { RegistrationFailedGameName, RegistrationFailedGameType, RegistrationFailedNoServer, RegistrationSucceeded, HostListReceived }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent() { text = ""; }
        public GUIContent(string text) { this.text = text; }
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }
        public GUIStyleState() { textColor = Color.black; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; }
        public GUIStyleState hover { get; set; }
        public GUIStyleState active { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public float fixedWidth { get; set; }
        public bool stretchHeight { get; set; }
        public TextClipping clipping { get; set; }
        public RectOffset border { get; set; }
        public RectOffset padding { get; set; }

        public GUIStyle()
        {
            normal = new GUIStyleState(); hover = new GUIStyleState(); active = new GUIStyleState();
            border = new RectOffset(); padding = new RectOffset();
        }

        /// A style that draws nothing of its own (a fresh blank style).
        public static GUIStyle none { get { return new GUIStyle(); } }

        /// <summary>
        /// These three sizes set all text measuring in this stub: characters count as half the font
        /// size wide and lines as 1.2 font sizes high, with 13 standing in when fontSize is 0,
        /// whereas Unity measures text from the font's own glyph metrics. For example, "abc" at
        /// fontSize 20 with no padding gives 3 × 10 = 30 wide and 24 high, whatever font is set.
        /// </summary>
        float size { get { return fontSize > 0 ? fontSize : 13; } }
        float charWidth { get { return size * 0.5f; } }
        float lineHeight { get { return size * 1.2f; } }

        /// Size of the text unwrapped: longest line times half the font size wide, lines times 1.2 font sizes high, plus padding.
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content.text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            float w = fixedWidth > 0 ? fixedWidth : longest * charWidth + padding.left + padding.right;
            return new Vector2(w, lines.Length * lineHeight + padding.top + padding.bottom);
        }

        /// Height of the text in the given width, wrapping at spaces when wordWrap is on.
        public float CalcHeight(GUIContent content, float width)
        {
            // Wrapping here counts characters against a line width of (width − horizontal padding)
            // / charWidth, at least one, not glyph widths as Unity does, so wrapped heights depend
            // only on word lengths.
            int perLine = Math.Max(1, (int)((width - padding.left - padding.right) / charWidth));
            int count = 0;
            foreach (string line in (content.text ?? "").Split('\n'))
                count += wordWrap ? WrappedLines(line, perLine) : 1;
            return count * lineHeight + padding.top + padding.bottom;
        }

        static int WrappedLines(string line, int perLine)
        {
            int lines = 1, used = 0;
            foreach (string word in line.Split(' '))
            {
                int len = word.Length;
                if (used > 0 && used + 1 + len > perLine) { lines++; used = 0; }
                else if (used > 0) used++;
                // a word longer than the line is broken over several lines
                while (len > perLine) { lines++; len -= perLine; }
                used += len;
            }
            return lines;
        }
    }

    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle verticalScrollbar { get; set; }
        public GUIStyle verticalScrollbarThumb { get; set; }
        public GUISkin()
        {
            box = new GUIStyle(); button = new GUIStyle(); label = new GUIStyle(); textField = new GUIStyle();
            verticalScrollbar = new GUIStyle(); verticalScrollbarThumb = new GUIStyle();
        }
    }

    /// Marks a method that a NetworkView RPC may call.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPCAttribute : Attribute { }

    /// A peer of the network game, known by its index (0 is the server).
    public struct NetworkPlayer
    {
        public int index;
        public NetworkPlayer(int index) { this.index = index; }
        public override string ToString() { return index.ToString(); }
    }

    /// A game registered with the master server.
    public sealed class HostData
    {
        public string gameType { get; set; }
        public string gameName { get; set; }
        public string guid { get; set; }
        public string[] ip { get; set; }
        public int port { get; set; }
    }
}
