/*
 * Supplies fixed numeric identifiers for the platform and for the device model reported by the
 * engine.
 */
using UnityEngine;
using System.Collections.Generic;


public class ApolloUtil
{
	private static Dictionary<string, int> ape;
	
	public static int PlatformID
	{
		get
		{
			// A constant that does not vary by device.
			return 2;
		}
	}
	
	public static int DeviceID
	{
		get
		{
			// Matches the exact, case-sensitive model string. Several models share a number, as
			// with the four entries returning 13, and any unlisted model returns 0.
			switch(SystemInfo.deviceModel)
			{
			case "iPhone1,1":
				return 1;
			case "iPhone1,2":
				return 2;
			case "iPhone2,1":
				return 3;
			case "iPhone3,1":
				return 4;
			case "iPhone3,3":
				return 4;
			case "iPhone4,1":
				return 5;
			case "iPhone5,1":
				return 6;
			case "iPhone5,2":
				return 6;
			case "iPod1,1":
				return 7;
			case "iPod2,1":
				return 8;
			case "iPod3,1":
				return 9;
			case "iPod4,1":
				return 10;
			case "iPod5,1":
				return 11;
			case "iPad1,1":
				return 12;
			case "iPad2,1":
				return 13;
			case "iPad2,2":
				return 13;
			case "iPad2,3":
				return 13;
			case "iPad2,4":
				return 13;
			case "iPad2,5":
				return 15;
			case "iPad2,6":
				return 15;
			case "iPad2,7":
				return 15;
			case "iPad3,1":
				return 14;
			case "iPad3,2":
				return 14;
			case "iPad3,3":
				return 14;
			case "iPad3,4":
				return 16;
			case "iPad3,5":
				return 16;
			case "iPad3,6":
				return 16;
			default:
				return 0;
			}
		}
	}

}
