/*
 * Arranges the layout group's children in a grid of equal cells. Rows and columns come from the
 * child count and fitType, and cells are stretched to fill the rect on each axis where fitX or
 * fitY is set. All the work happens in CalculateLayoutInputHorizontal, which both positions each
 * child and reports the grid's size to the layout system; the other three layout overrides do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlexibleGridLayout : LayoutGroup
{
    public enum FitTypes
    {
        UNIFORM,
        HEIGHT,
        WIDTH,
        FIXED_ROWS,
        FIXED_COlUMNS
    }

    public int rows;
    public int columns;
    public Vector2 cellSize;
    public FitTypes fitType;
    public Vector2 spacing;
    public bool fitX;
    public bool fitY;

    Vector2[] childPositions  = new Vector2[0];
    int preferredRows = 1;
    float calculatedHeight;

    float availableWidth
    {
        get
        {
            return (rectTransform.rect.width - padding.horizontal) + spacing.x;
        }
    }

    public override void CalculateLayoutInputHorizontal()
    {
        base.CalculateLayoutInputHorizontal();

        // UNIFORM, WIDTH and HEIGHT force both fit flags on and start from a square grid: 5
        // children give sqrt ≈ 2.24, so 3 rows and 3 columns. WIDTH then recomputes rows as
        // ceil(5/3) = 2, and HEIGHT recomputes columns the same way.
        if (fitType == FitTypes.WIDTH || fitType == FitTypes.HEIGHT || fitType == FitTypes.UNIFORM)
        {
            fitX = true;
            fitY = true;
            float sqrRt = Mathf.Sqrt(transform.childCount);
            rows = Mathf.CeilToInt(sqrRt);
            columns = Mathf.CeilToInt(sqrRt);
        }

        if (fitType == FitTypes.WIDTH || fitType == FitTypes.FIXED_COlUMNS)
        {
            rows = Mathf.CeilToInt(transform.childCount / (float)columns);
        }
        if (fitType == FitTypes.HEIGHT || fitType == FitTypes.FIXED_ROWS)
        {
            columns = Mathf.CeilToInt(transform.childCount / (float)rows);
        }
        // Clamping to 1 keeps the cell-size divisions below from dividing by zero when there are
        // no children, since ceil(0) gives 0 rows and columns.
        rows = Mathf.Max(rows, 1);
        columns = Mathf.Max(columns, 1);

        float parentWidth = rectTransform.rect.width;
        float parentHeight = rectTransform.rect.height;

        // Cell width is the padded width minus the gaps between columns, shared equally: width
        // 300, padding 10 on each side, spacing 5 and 3 columns give (280 - 10) / 3 = 90.
        float cellWidth = (((parentWidth - padding.left - padding.right) - (spacing.x *(columns -1))) / columns);
        float cellHeight = (((parentHeight - padding.top - padding.bottom) - (spacing.y * (rows - 1))) / rows);

        cellSize.x = fitX ? cellWidth : cellSize.x;
        cellSize.y = fitY ? cellHeight : cellSize.y;

        int columnCount = 0;
        int rowCount = 0;

        // Grid counts come from transform.childCount, but only rectChildren are placed, filled row
        // by row from the top-left. With 3 columns, child 4 lands in row 1, column 1, at x = 90 +
        // 5 + 10 = 105.
        for (int i = 0; i < rectChildren.Count; i++)
        {
            rowCount = i / columns;
            columnCount = i % columns;

            var item = rectChildren[i];

            var xPos = (cellSize.x * columnCount) + (spacing.x * columnCount) +padding.left;
            var yPos = (cellSize.y * rowCount) + (spacing.y * rowCount) + padding.top;

            SetChildAlongAxis(item, 0, xPos, cellSize.x);
            SetChildAlongAxis(item, 1, yPos, cellSize.y);
        }
        // The reported size adds one spacing per row or column, including after the last, and
        // leaves out padding; the same value is given as min and preferred.
        float sizeY = (cellSize.y + spacing.y) * rows;
        float sizeX = (cellSize.x + spacing.x) * columns;

        SetLayoutInputForAxis(sizeX, sizeX, -1, 0);
        SetLayoutInputForAxis(sizeY, sizeY, -1, 1);

    }

    public override void CalculateLayoutInputVertical()
    {
    }

    public override void SetLayoutHorizontal()
    {
    }

    public override void SetLayoutVertical()
    {
    }
}
