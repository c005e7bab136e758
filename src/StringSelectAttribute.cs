/*
 * Property attribute with an overridable FillItems hook that leaves the list unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class StringSelectAttribute : PropertyAttribute
{
    public virtual void FillItems(List<string> items)
    {
    }
}
