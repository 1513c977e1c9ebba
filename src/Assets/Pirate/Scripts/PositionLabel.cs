using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of the in-race positions list: the driver and how far behind (or the score).
/// </summary>
public class PositionLabel : MonoBehaviour
{
	public Text Name;
	public Text Value;

	private readonly Color playerColor = new Color(253f / 255f, 127f / 255f, 52f / 255f);

	// stars: the reward of the place, below zero for none (the list shows none while racing)
	public void SetValues(string name, string value, bool isPlayer, int stars)
	{
		Name.text = name;
		Value.text = value;
		Name.color = isPlayer ? playerColor : Color.white;
		Value.color = isPlayer ? playerColor : Color.white;
	}
}
