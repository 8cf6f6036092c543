// Stand-in for Prime31's Action extensions (no Prime31 here): fire() invokes an event's delegate when it has one.
using System;

namespace Prime31
{
	public static class ActionExtensions
	{
		public static void fire(this Action handler)
		{
			if (handler != null)
				handler();
		}

		public static void fire<T>(this Action<T> handler, T param)
		{
			if (handler != null)
				handler(param);
		}

		public static void fire<T1, T2>(this Action<T1, T2> handler, T1 param1, T2 param2)
		{
			if (handler != null)
				handler(param1, param2);
		}

		public static void fire<T1, T2, T3>(this Action<T1, T2, T3> handler, T1 param1, T2 param2, T3 param3)
		{
			if (handler != null)
				handler(param1, param2, param3);
		}
	}
}
