using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the GridLayoutGroup column count from the width of its parent.
/// </summary>
public class HUB_fixColumnCount : MonoBehaviour
{

	// Keep track of parent object
	public GameObject parentObject;

	void Awake()
	{
		// Determine how many columns you can fit
		// with the correct column sizes
		parentObject = gameObject.transform.parent.gameObject;
		RecalculateColumnConstraintCount();
	}

	void RecalculateColumnConstraintCount()
	{
		 float width;

		GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
		width = parentObject.GetComponent<RectTransform>().rect.width;
		float cellWidth = grid.cellSize.x + grid.spacing.x;
		// For example, a 1000 wide parent with 300 cells and 20 spacing gives 3.125, so 3 columns.
		// A parent narrower than one cell gives 0.
		int numberOfColumns = Mathf.FloorToInt(width / cellWidth);
		grid.constraintCount = numberOfColumns;
	}

	/// <summary>
	/// Unity calls this on every resize, which keeps the column count matched to the current width.
	/// </summary>
	private void OnRectTransformDimensionsChange()
	{
		RecalculateColumnConstraintCount();
	}

}
