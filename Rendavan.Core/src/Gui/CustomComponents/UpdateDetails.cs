using System;
using System.Collections;

using Rendavan.Beans;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// One update as the pick list and the review screen see it: the update, where the user put it
	/// (pick list, review, defer) and the handlers of its readme and licence links.
	/// </summary>
	public class UpdateDetails
	{
		/// <summary>
		/// PICKLIST: not selected; REVIEW: selected to install; TODEFER: selected to defer.
		/// </summary>
		public enum ReviewType { PICKLIST, REVIEW, TODEFER }

		private Update update;
		private ReviewType type = ReviewType.PICKLIST;
		private DeferStatus deferstatus;
		private EventHandler[] updateevents;

		/// <summary>
		/// Creates the details of an update that is not selected yet.
		/// </summary>
		public UpdateDetails(Update u, EventHandler[] updateEvents, DeferStatus defer)
		{
			update = u;
			updateevents = updateEvents;
			deferstatus = defer;
		}

		public Update Update
		{
			get { return update; }
		}

		public ReviewType Type
		{
			get { return type; }
			set { type = value; }
		}

		/// <summary>
		/// CANNOTDEFFER when the update cannot be deferred (already deferred, or a hidden update).
		/// </summary>
		public DeferStatus DeferStatus
		{
			get { return deferstatus; }
		}

		/// <summary>
		/// The controller's update handlers: readme, licence, hide, restore, URL.
		/// </summary>
		public EventHandler[] UpdateEvents
		{
			get { return updateevents; }
		}

		/// <summary>
		/// The update followed by its co-requisites.
		/// </summary>
		public Update[] UpdateList
		{
			get
			{
				ArrayList list = new ArrayList();
				list.Add(update);
				if (update.Detector != null && update.Detector.CoreqUpdates != null)
					list.AddRange(update.Detector.CoreqUpdates);
				return (Update[])list.ToArray(typeof(Update));
			}
		}
	}
}
