using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line of the results: place, driver, car, time or score, and in career the stars of the place.
/// </summary>
public class ResultsPositionLabel : MonoBehaviour
{
	public Text Position;
	public Text Name;
	public Text Car;
	public Text Value;
	public Image[] Stars = new Image[0];

	private readonly Color playerColor = new Color(253f / 255f, 127f / 255f, 52f / 255f);

	public void SetValues(string name, string value, string car, string position, int stars, bool isPlayer, bool career)
	{
		Name.text = name;
		Value.text = value;
		Car.text = car;
		Position.text = position;
		Name.color = isPlayer ? playerColor : Color.white;
		for (int i = 0; i < Stars.Length; i++)
		{
			Stars[i].gameObject.SetActive(career && i < stars);
		}
	}
}
