/*
 * Wraps three Attendance server calls. Each sends the stored user ID and access token. Its lambda
 * turns a successful result into model objects and passes them to the caller's callback, or passes
 * nulls when nothing was parsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using com.quaretra.project.client.model.account;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quaretra.project.client.command {
	public class Attendance : ICommand {
		/// <summary>
		/// The whole result maps onto AttendanceInfo, with no wrapper key.
		/// </summary>
		public static Client.NetworkHandler getAttendanceInfo(Action<Client.NetworkHandler, AttendanceInfo> callback) {
			return Attendance.client.request((Client.NetworkHandler handle)=>{
				AttendanceInfo attendanceInfo = null;
				if (handle.isSucceed) {
					JObject result = (JObject)(handle.response.result);
					attendanceInfo = result.ToObject<AttendanceInfo>();
				}
				
				if (callback != null) {
					callback(handle, attendanceInfo);
				}
			}, false,
				"Attendance",
				"GetAttendanceInfo",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken}
				}
			);
		}

		public static Client.NetworkHandler checkAttendance(Action<Client.NetworkHandler, List<RecentProvide>> callback) {
			return Attendance.client.request((Client.NetworkHandler handle)=>{
				List<RecentProvide> attendanceList = null;
				// Parses only when the request succeeded and a result is present; otherwise the
				// callback gets a null list. The rewards come from the AttendanceList entry.
				if (handle.isSucceed && handle.response.result != null) {
					JObject result = (JObject)(handle.response.result);
					Hashtable hash = result.ToObject<Hashtable>();
					JArray attendanceListStr = (JArray)hash["AttendanceList"];
					attendanceList = attendanceListStr.ToObject<List<RecentProvide>>();
				}
				
				if (callback != null) {
					callback(handle, attendanceList);
				}
			}, false,
				"Attendance",
				"CheckAttendance",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken}
				}
			);
		}
		/// <summary>
		/// Result shape for the comeback call: the status, plus the RecentProvide list under take,
		/// returned together from one request.
		/// </summary>
		private class ComebackResponse {
			public ComebackStatus status;
			public List<RecentProvide> take;
		}

		public static Client.NetworkHandler comebackAttendanceGetAndTake(Action<Client.NetworkHandler, ComebackStatus, List<RecentProvide>> callback) {
			return Attendance.client.request(handle=>{
				ComebackStatus status = null;
				List<RecentProvide> rp = null;
				if (handle.isSucceed && handle.response.result != null) {
					JObject result = (JObject)(handle.response.result);
					ComebackResponse response = result.ToObject<ComebackResponse>();
					status = response.status;
					rp = response.take;
				}
				
				if (callback != null) {
					// Status and rewards are both null whenever parsing was skipped.
					callback(handle, status, rp);
				}
			}, false, 
				"Attendance",
				"ComebackAttendanceGetAndTake",
				new Hashtable {
					{"UserObjectID", Client.userObjectID},
					{"AccessToken", Client.accessToken}
				}
			);
		}
	}
}
