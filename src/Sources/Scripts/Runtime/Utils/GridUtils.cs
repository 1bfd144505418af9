using System.Collections.Generic;
using UnityEngine;

/*
 * Grille d'éléments ancrés en haut à gauche : ligne après ligne, de gauche à droite
 */
public static class GridUtils
{
    public class GridParameters
    {
        public Vector2 cellSize;
        public Vector2 spacing;
        public int columnCount;
        // x = gauche, y = haut, z = droite, w = bas
        public Vector4 padding;

        public GridParameters(Vector2 pCellSize, Vector2 pSpacing, int pColumnCount, Vector4 pPadding)
        {
            cellSize = pCellSize;
            spacing = pSpacing;
            columnCount = pColumnCount;
            padding = pPadding;
        }
    }

    /*
     * Positions (anchoredPosition) des pCount premières cases de la grille
     */
    public static List<Vector2> GetPositionForItems(int pCount, GridParameters pParams)
    {
        List<Vector2> lPositions = new List<Vector2>();
        for (int i = 0; i < pCount; i++)
        {
            int lColumn = i % pParams.columnCount;
            int lRow = i / pParams.columnCount;
            lPositions.Add(new Vector2(
                pParams.padding.x + (pParams.spacing.x + pParams.cellSize.x) * lColumn,
                -pParams.padding.y - (pParams.spacing.y + pParams.cellSize.y) * lRow));
        }
        return lPositions;
    }
}
