/*
 * Shows one paint choice: setPaint loads its sprite by resource path and sets its price and lock
 * state, and the Painted and Locked setters keep the equipped and unavailable overlays in step
 * with their flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaintButton : MonoBehaviour
{
	public Image paint,equipped,unavailable;
	public Text priceLabel;
	bool painted;
	public bool locked = false;
	
	public void setPaint(string path, int price)
	{
		paint.sprite = Resources.Load<Sprite>(path);
		priceLabel.text = price.ToString(); 

		// A paint with price 0 is unlocked whatever UnlockedContent holds.
		if(PlayerProfile.Instance.UnlockedContent.Contains(path) || price == 0)
			Locked = false;
		else
			Locked = true;
	}

	public bool Painted
	{
		get{ return this.painted;}
		set{ painted = value;
			equipped.gameObject.SetActive(painted);
		}
	}

	public bool Locked
	{
		get{ return this.locked;}
		set{ locked = value;
			unavailable.gameObject.SetActive(locked);
		}
	}
}
