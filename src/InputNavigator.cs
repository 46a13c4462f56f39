/*
 * On Tab, moves UI selection from the current selectable to the one that navigation finds below
 * it. Nothing happens if nothing is selected or no selectable lies below.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputNavigator : MonoBehaviour {
    EventSystem system;

	void Start() {
        // EventSystem.current is cached once here and used for every later Tab press.
        system = EventSystem.current;
	}

	void Update() {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if(system.currentSelectedGameObject != null)
            {
                Selectable next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
                if (next != null)
                {
                    InputField inputfield = next.GetComponent<InputField>();
                    if (inputfield != null)
                        inputfield.OnPointerClick(new PointerEventData(system));    //if it's an input field, also set the text caret
                    system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
                }
            }
        }
	}
}
