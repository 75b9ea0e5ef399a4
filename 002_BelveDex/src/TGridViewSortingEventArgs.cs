/*
 * Event data for TGridView's Sorting and Grouping events: the column involved, plus a Handled flag
 * that stops TGridView's default sort or group when set. IsManualGroup marks requests from
 * DoGroupForColumn.
 */
namespace BelveDex
{
	using System;

	public class TGridViewSortingEventArgs : EventArgs
	{
		public TGridViewSortingEventArgs(TGridViewColumn sort)
		{
			SortColumn = sort;
		}

		public TGridViewColumn SortColumn
		{
			get;
			private set;
		}

		public bool Handled
		{
			get;
			set;
		}
	}
	public class TGridViewGroupingEventArgs : EventArgs
	{
		public TGridViewGroupingEventArgs(TGridViewColumn group)
		{
			GroupColumn = group;
			IsManualGroup = false;
		}

		public TGridViewColumn GroupColumn
		{
			get;
			private set;
		}

		public bool Handled
		{
			get;
			set;
		}

		public bool IsManualGroup
		{
			get;
			set;
		}
	}
}
