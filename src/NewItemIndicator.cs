/*
 * Count badge whose number lives in a label and whose size is its background sprite's size;
 * NewItemDetector writes Value and shows or hides it.
 */
using UnityEngine;

public class NewItemIndicator : ELNERO_MonoBehaviour
{
  public UISprite background;
  public ELNERO_UILabel numberLabel;

  public int Value
  {
    get
    {
      int number = 0;

      // Returns 0 when the label text isn't a number, e.g. when it is empty.
      if ( ! int.TryParse(numberLabel.text, out number ) )
      {
        number = 0;
      }

      return number;
    }
    set
    {
      numberLabel.text = value.ToString();
    }
  }

  public int width
  {
    get { return background.width; }
    set { background.width = value; }
  }

  public int height
  {
    get { return background.height; }
    set { background.height = value; }
  }

  public void SetSize( int w, int h ) { width = w; height = h; }
  public Vector2 GetSize() { return new Vector2( width, height ); }
}
