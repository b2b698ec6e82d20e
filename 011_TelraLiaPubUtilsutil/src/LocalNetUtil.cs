/*
 * Reports whether any local port in an inclusive range is in use, by scanning the machine's TCP
 * listeners, then UDP listeners, then active TCP connections.
 */
using System.Net.NetworkInformation;

namespace TelraLia.Pub.Utils.util { 

	public class LocalNetUtil {

		public static bool IsPortUsed(uint portFrom, uint portTo){
			IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
			System.Net.IPEndPoint[] ipEndPoint = properties.GetActiveTcpListeners();
			System.Net.IPEndPoint[] ipEndPoints = properties.GetActiveUdpListeners();
			TcpConnectionInformation[] tcpConnectionInformation = properties.GetActiveTcpConnections();

			foreach (System.Net.IPEndPoint p in ipEndPoint){
				if (p.Port >= portFrom && p.Port <= portTo){
					return true;
				}
			}
			foreach (System.Net.IPEndPoint p in ipEndPoints){
				if (p.Port >= portFrom && p.Port <= portTo) {
					return true;
				}
			}
			// Connections are matched by their local end, so a port held by an outbound connection
			// also counts as used; if portFrom exceeds portTo nothing can match and the result is
			// false.
			foreach (TcpConnectionInformation tci in tcpConnectionInformation){
				if (tci.LocalEndPoint.Port >= portFrom && tci.LocalEndPoint.Port <= portTo) {
					return true;
				}	
			}
			return false;
		}

	}

}
