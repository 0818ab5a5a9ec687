/*
 * Holds the state that filter components share through a cascading parameter: the active filter
 * entries, each filter's set and reset callbacks, and open callbacks paired with a filter name.
 * Every list starts empty.
 */
using QUAVINEXModels.Models.Api;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Client.Components.FilterComponent
{
	public class FilterEvent
	{
		public string FilterName { get; set; }
		public string Caption { get; set; }
		public Action<string,string,int> FilterAction { get; set; }

		public Func<bool, Task> ResetAction { get; set; }
	}

	public class FilterContextModel
	{
		public List<Filtre> Filters { get; set; } = new List<Filtre>();
		public List<FilterEvent> SetFilterEvents { get; set; } = new List<FilterEvent>();
		public List<(string, Func<Task>)> RegisterOpenEvent { get; set; } = new List<(string, Func<Task>)>();
	}
}
