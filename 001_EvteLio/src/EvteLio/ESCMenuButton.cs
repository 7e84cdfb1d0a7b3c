/*
 * Shows a hover sprite while the pointer is over this button; HoverOff hides it on demand.
 */
using UnityEngine;

namespace EvteLio
{
public class ESCMenuButton : MonoBehaviour
{
	[SerializeField]
	UISprite hoverSprite;
	

	public void HoverOff()
	{
		hoverSprite.enabled = false;
	}

	void OnHover(bool isOver)
	{
		if (isOver)
		{
			hoverSprite.enabled = true;
		}
		else
		{
			hoverSprite.enabled = false;
		}
	}


}
}
