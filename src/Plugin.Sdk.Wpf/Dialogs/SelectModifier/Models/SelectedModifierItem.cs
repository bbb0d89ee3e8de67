/*
 * Plain data holder for one chosen modifier: its id, group id, name, current count and maximum
 * count.
 */
using System;

namespace Plugin.Sdk.Wpf.Dialogs.SelectModifier.Models
{
	public class SelectedModifierItem
	{
		public Guid Id { get; set; }
		public Guid ModifierGroup { get; set; }
		public string Name { get; set; }
		public int MaxCount { get; set; }
		public int Count { get; set; }
	}
}
