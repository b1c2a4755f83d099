// Stand-in for NGUI's UITable: lays its active children out in rows and columns, each cell as big as
// the child's widget, on Reposition, at start, and on the frame after repositionNow is set.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
	public enum Direction { Down, Up }

	/// <summary>Children per row; 0 puts them all in one column.</summary>
	public int columns = 0;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;

	[System.NonSerialized] bool mReposition = false;

	public bool repositionNow
	{
		set { if (value) mReposition = true; }
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void LateUpdate()
	{
		if (mReposition) Reposition();
	}

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		return list;
	}

	/// <summary>Places the children: column widths and row heights are the largest widgets in them.</summary>
	public void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		int perRow = columns > 0 ? columns : 1;
		int rows = (children.Count + perRow - 1) / perRow;
		float[] colWidth = new float[perRow];
		float[] rowHeight = new float[rows];

		for (int i = 0; i < children.Count; i++)
		{
			UIWidget w = children[i].GetComponent<UIWidget>();
			Vector3 scale = children[i].localScale;
			float cw = w != null ? w.width * scale.x : 0f;
			float ch = w != null ? w.height * scale.y : 0f;
			colWidth[i % perRow] = Mathf.Max(colWidth[i % perRow], cw);
			rowHeight[i / perRow] = Mathf.Max(rowHeight[i / perRow], ch);
		}

		float y = 0f;
		for (int r = 0; r < rows; r++)
		{
			float x = 0f;
			for (int c = 0; c < perRow && r * perRow + c < children.Count; c++)
			{
				Transform t = children[r * perRow + c];
				float py = direction == Direction.Down ? -(y + padding.y) : y + padding.y;
				t.localPosition = new Vector3(x + padding.x, py, t.localPosition.z);
				x += colWidth[c] + padding.x * 2f;
			}
			y += rowHeight[r] + padding.y * 2f;
		}
	}
}
