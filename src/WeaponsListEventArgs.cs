/*
 * Event data holding a single usage text, set at construction and read-only afterwards.
 */
using System;

namespace ACPlus
{
	class WeaponsListEventArgs : EventArgs
	{
		private readonly string _usage;

		internal WeaponsListEventArgs(string usage)
			: base()
		{
			_usage = usage;
		}

		internal string Usage
		{
			get
			{
				return _usage;
			}
		}
	}
}
