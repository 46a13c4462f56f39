using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds and tracks a ten-pin triangle as children of this object. PlacePins destroys any tracked
/// pins and spawns rows of one to four pins. ActivatePins rebuilds the list from the current
/// children and hands the pins to physics. PinsDown, AnyPinFalling and RemoveFallenPins then read
/// or reset that list. Other scripts reach the manager through the static instance set in Awake.
/// </summary>
public class BowlingPinManager : MonoBehaviour
{
    public static BowlingPinManager instance;

    public float spacing;
    public GameObject pinPrefab;

    private List<BowlingPin> pins;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        PlacePins();
    }

    public void PlacePins()
    {
        if (pins != null && pins.Count > 0)
        {
            foreach (BowlingPin pin in pins)
            {
                Destroy(pin.gameObject);
            }
        }

        pins = new List<BowlingPin>();
        // Rows 1 to 4 hold 1, 2, 3 and 4 pins, 10 in total.
        for (int row = 1; row < 5; row++)
        {
            for (int xInRow = 0; xInRow < row; xInRow++)
            {
                BowlingPin pin = Instantiate(pinPrefab, transform).GetComponent<BowlingPin>();
                pin.SetPinPosition(row, xInRow, spacing);
                pins.Add(pin);
            }
        }
    }

    public int PinsDown()
    {
        int count = 0;
        foreach (BowlingPin pin in pins)
        {
            if (!pin.IsUpright())
            {
                count++;
            }
        }
        return count;
    }

    public void ActivatePins()
    {
        // Rebuilding the list from the children drops pins that RemoveFallenPins destroyed but
        // left in the list.
        UpdatePinList();
        foreach (BowlingPin pin in pins)
        {
            pin.SetKinematic(false);
        }
    }

    public void RemoveFallenPins()
    {
        for (int i = 0; i < pins.Count; i++)
        {
            BowlingPin pin = pins[i];
            // Standing pins go back to their slot and freeze; knocked pins are destroyed.
            if (pin.IsUpright())
            {
                pin.ResetPin();
            }
            else
            {
                Destroy(pin.gameObject);
            }
        }
    }

    public void UpdatePinList()
    {
        pins = new List<BowlingPin>();
        foreach (Transform child in transform)
        {
            pins.Add(child.GetComponent<BowlingPin>());
        }
    }

    public bool AnyPinFalling()
    {
        foreach (BowlingPin pin in pins)
        {
            if (pin.IsFalling())
            {
                return true;
            }
        }
        return false;
    }
}
