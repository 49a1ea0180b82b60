/*
 * Event data carrying a deployed Warband, stored unchanged in a public field.
 */
using System;

	public class WarbandDeployedEventArgs : System.EventArgs {
		
		public GarleVel.Battle.Warband warband;

		public WarbandDeployedEventArgs (GarleVel.Battle.Warband w) {
			warband = w;
		}

	}
