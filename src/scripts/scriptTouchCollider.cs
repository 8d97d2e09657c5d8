/*
 * Exposes scriptSpellTargetingCollider under its own component name, adding no members.
 */
using System;
using UnityEngine;

[Serializable]
public class scriptTouchCollider : scriptSpellTargetingCollider
{
    public scriptTouchCollider()
    {
    }
}
