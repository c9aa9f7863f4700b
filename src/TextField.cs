/*
 * A clickable text input drawn through a TextMesh. The static selected field lets at most one
 * instance take keystrokes at a time. Update applies backspace, ends input on return, enter or
 * escape, keeps only digits when isNumeric is set, and draws a cursor that blinks every half
 * second. The font grows by 3 when the field is hovered or selected, but not twice when it is
 * both.
 */
using UnityEngine;
public class TextField : MonoBehaviour {
    private static TextField selected=null;
    private bool isInside;
    public bool isNumeric;
    public string text;
    private TextMesh mesh;
	void Start () {
        isInside=false;
        mesh=GetComponent<TextMesh>();
	}

    private float blink;
    private string cursor="|";
    
    void Update () {
        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)){
            SetSelected(false);
        }
        if(Time.time-blink>0.5f){
            // The cursor switches between "|" and a space each time more than 0.5 s has passed
            // since the last switch.
            cursor=cursor=="|"?" ":"|";
            blink=Time.time;
        }
        if(selected==this){
            foreach (char c in Input.inputString)
            {
                if (c == '\b') // has backspace/delete been pressed?
                {
                    if (text.Length != 0)
                    {
                        text = text.Substring(0, text.Length - 1);
                    }
                }else if (c == '\n') // enter key?
                {
                    SetSelected(false);
                    break;
                }
                else
                {
                    if (!isNumeric || (c>='0' && c<='9'))
                        text += c;
                }
            }
        }
        mesh.text=text+((selected==this)?cursor:string.Empty);
    }
    public void SetSelected(bool s){
        // Selecting this field first deselects the previously selected one, which shrinks its font
        // back.
        if(selected!=null && selected!=this){
            selected.SetSelected(false);
        }
        // The size changes only when the mouse is outside and the selection state actually flips,
        // because hovering already added 3. Clicking a hovered field leaves its size alone.
        // Deselecting while hovered keeps the hover size, and the later OnMouseExit removes it.
        if(!isInside && s!=(selected==this))mesh.fontSize+=(s?(3):(-3));
        selected=s?this:null; 
    }
    private void OnMouseEnter()
    {
       isInside=true;
       if(selected!=this){
           mesh.fontSize+=3;
       }
    }
    private void OnMouseExit()
    {
        isInside=false;
        if(selected!=this){
            mesh.fontSize-=3;
        }   
    }
    private void OnMouseDown()
    {
        SetSelected(true);  
    }
}
