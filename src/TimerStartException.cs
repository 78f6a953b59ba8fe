/*
 * Application exception that carries only a message string.
 */
using System;

namespace MelvaTia
{
		public class TimerStartException :  System.ApplicationException
		{
			public TimerStartException( string message) : base( message)
			{
			}
		}
}
