/*
 * Gives an achievement a shared shape. Subclasses decide completion in Check and may set the
 * protected achieved flag. Reset clears the flag. The level methods default to no next level and
 * no lower-level relation.
 */
using UnityEngine;

public abstract class Achievement {
    public Sprite icon;
    public string name;

    protected bool achieved;

    public abstract bool Check();

    public bool IsAchieved() {
        return achieved;
    }

    public void Reset() {
        this.achieved = false;
    }

    public virtual Achievement GetNextLevel() {
        return null;
    }

    public virtual bool IsLowerLevelOf(Achievement achievement) {
        return false;
    }

    /// <summary>
    /// Achievement is not a MonoBehaviour, so this helper gives subclasses a direct route to the
    /// scene search on UnityEngine.Object.
    /// </summary>
    protected static T FindObjectOfType<T>() where T : Object {
        return Object.FindObjectOfType<T>();
    }
}
