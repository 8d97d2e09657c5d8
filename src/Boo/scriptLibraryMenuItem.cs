/*
 * Holds a spell name for a library menu entry and passes it to the menu for detail text. Identify
 * offers one popup choice per SpellComponent, and each choice opens a text prompt whose answer
 * goes to the menu with the spell name and that component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;


[Serializable]
public class scriptLibraryMenuItem : scriptMenuItem
{
	private string myName;

	public scriptLibraryMenuItem()
	{
	}

	public virtual void SetSpellName(string spell)
	{
		myName = spell;
	}

	public override void SetDetailText()
	{
		this.menu.SetLibraryDetailText(myName);
	}

	public virtual void Identify()
	{
		List<string> componentNames;
		List<Action> identifyActions;
		HideContextMenu();
		componentNames = new List<string>(Enum.GetNames(typeof(SpellComponent)));
		identifyActions = new List<Action>();
		for (int i = 0; i < componentNames.Count; i++)
		{
			// Declared inside the loop so each delegate captures its own value rather than a
			// shared one.
			Enum value;
			// Enum.GetValues and Enum.GetNames use the same order, so index i pairs each label
			// with its value.
			value = (Enum)((IList)Enum.GetValues(typeof(SpellComponent)))[i];
			identifyActions.Add(delegate
			{
				this.menu.SummonPrompt("What is the " + System.Enum.GetName(typeof(SpellComponent), value).ToLower() + " of this spell?", string.Empty, delegate(string newID)
				{
					this.menu.SelfIdentifySpell(myName, (SpellComponent)value, newID);
				});
			});
		}
		this.menu.SummonPopup("What would you like to identify?", componentNames.ToArray(), identifyActions.ToArray());
	}
}
