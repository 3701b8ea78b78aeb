/*
 * Keeps the control scheme in a static field and cycles it from a button. The virtual stick shows
 * only for FreeStick, and the scheme's name is written into a text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlSwitch : MonoBehaviour
{
	public static ControlSceheme controlSceheme = ControlSceheme.LeftRight;

	public enum ControlSceheme
	{
		FreeStick = 0,
		LeftRight,

		SchemeCount
	};

	public Text text;
	public GameObject vstick;

	// Use this for initialization
	void Start ()
	{
		UpdateUI();
	}
	
	public void NextControlScheme ()
	{
		// SchemeCount marks the end, so the modulo wraps LeftRight back to FreeStick.
		controlSceheme = (ControlSceheme)(((int)controlSceheme + 1)%((int)ControlSceheme.SchemeCount));
		UpdateUI ();
	}

	void UpdateUI()
	{
		if (controlSceheme == ControlSceheme.FreeStick)
		{
			vstick.SetActive (true);
		}
		else
		{
			vstick.SetActive (false);
		}
		text.text = controlSceheme.ToString ();
	}
}
