/*
 * Three billboard render modes with default numbering, from 0 (Normal) to 2 (Vertical).
 */
using UnityEngine;

public enum RenderBillBoardType
{
    Normal,
    Horizontal,
    Vertical
}
