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
		List<string> list;
		List<Action> list2;
		HideContextMenu();
		list = new List<string>(Enum.GetNames(typeof(SpellComponent)));
		list2 = new List<Action>();
		for (int i = 0; i < list.Count; i++)
		{
			Enum value;
			value = (Enum)((IList)Enum.GetValues(typeof(SpellComponent)))[i];
			list2.Add((Action)delegate
			{
				this.menu.SummonPrompt("What is the " + System.Enum.GetName(typeof(SpellComponent), value).ToLower() + " of this spell?", string.Empty, (Action<string>)delegate(string newID)
				{
					this.menu.SelfIdentifySpell(myName, (SpellComponent)value, newID);
				});
			});
		}
		this.menu.SummonPopup("What would you like to identify?", list.ToArray(), list2.ToArray());
	}
}
