using UnityEngine;

public class Progress : MonoBehaviour {

    private float barValue, barGoalValue, decayLevel;
    private string barText;

    public Vector2 pos, size;

    public Texture2D emptyTex, fullTex, whitepixel;
	// whitepixel is the present foreground texture, whether it's the background acting as the foreground in the actual foreground, or in the splash'd region
	// It'll always be white

    private bool isVisible;

    public bool showText, splash;
    public int depth;
    public int padding;

    public int backgroundStyle;
	// 0 - no style
	// 1 - line under
	// 2 - texture used

    public Color color;

    public GUIStyle style;

	public Progress Init() {
        backgroundStyle = 2;
        showText = true;
        splash = true;
        padding = 3;
        color = Color.white;
		style = new GUIStyle();
		style.alignment = TextAnchor.MiddleCenter;
        fullTex = whitepixel = (Texture2D)Resources.Load( "Textures/whitepixel" );
		return this;
	}

    void OnGUI() {
        GUI.depth = depth;
        if ( isVisible ) {
            DrawBar();
		}
    }

    public void DrawBar() {
        //Only need to do this stuff once per frame, but can't use OnPreRender

        // Easing function used for the gray moving bar
        barValue += 0.1f * (barGoalValue - barValue);

        // Exponential decay to give the flash idea 
        decayLevel *= 0.95f;

        // Don't need to worry about recalculating this every frame, but screen resizing... probably doesn't mess things anyway.
        int x = Mathf.RoundToInt( pos.x ), // Top left corner, x
            y = Mathf.RoundToInt( pos.y ),// Top left corner, y
            w = Mathf.RoundToInt( size.x ), // Total width
            h = Mathf.RoundToInt( size.y ), // Total height
            floorLim = Mathf.RoundToInt( Mathf.Min( barGoalValue, barValue ) * (w - 2 * padding) ), // Width of default colored (non-splashed) section
            fullLim = Mathf.RoundToInt( (splash?Mathf.Max( barGoalValue, barValue ):barValue) * (w - 2 * padding) ); // Width of splashed + default colored sections

        // Instead of drawing like an enclosure around the bar we draw behind it
        if ( backgroundStyle == 2 )
            GUI.Box( new Rect( x,y,w,h ), emptyTex );
        else if( backgroundStyle == 1 ) {
            GUI.color = new Color(0,0,0,0.5f);
            GUI.DrawTexture( new Rect( x, y + (h-1)/2f, w, 1 ), whitepixel );
        }

        // padding between the background rectangle and the animation
        x += padding;
        y += padding;
        w -= 2 * padding;
        h -= 2 * padding;

        GUI.color = color;

        // Filled in portion determines the max filled-in width, from the edge up to fullLim
		GUI.BeginGroup( new Rect( x,y, fullLim, h ) );
		// Crops off the right side of the full texture at the point fullLim.
		GUI.DrawTexture( new Rect( 0,0,w,h ), fullTex );
		GUI.EndGroup();
        
		// If there's a visible splash of the wider color, put a group from the starting edge of the filled in area through
		// to the full width, but have the draw texture start at the actual edge so it doesn't scale the alpha bar or shift its texture
		if ( splash && decayLevel >= 1f/255f ) {

			GUI.BeginGroup( new Rect( x+floorLim,y, fullLim-floorLim, h ) );
			GUI.color = new Color(1,1,1,decayLevel);
			// Drawn at -floorLim so the texture lines up with the main bar inside the shifted
			// group.
			GUI.DrawTexture( new Rect( -floorLim, 0, w, h ), fullTex );
			GUI.EndGroup();
        }

        // Do the text on top of the bar. Sometimes you might not want it
		GUI.color = Color.white;

		if ( showText ) 
			GUI.Label( new Rect( pos.x,pos.y, size.x, size.y ), barText, style );
    }

    public void SetProgress( int val, int max, bool force ) {

        float oldBarGoalValue = barGoalValue;

        // A zero max blanks the bar and text instead of dividing by zero.
        if ( max == 0 ) {
            barText = string.Empty;
            barGoalValue = 0f;
        } else {
            barText = string.Empty + val + " / " + max;
            barGoalValue = (float)val / (float)max;
        }
        
        // The splash restarts only when the goal really changes.
        if ( oldBarGoalValue != barGoalValue ) {
            decayLevel = 1;
        }

        // Force skips the easing and the splash, jumping straight to the goal.
        if ( force ) {
            barValue = barGoalValue;
            decayLevel = 0f;
        }

    }

	public void setVisible( bool visible ) {
		// On becoming visible the bar jumps to its goal, so changes made while hidden are not
		// animated.
		if( !isVisible && visible ) {
			barValue = barGoalValue;
			decayLevel = 0;
		}
		isVisible = visible;
	}
	
}
