/*
 * Reddit account model that only passes its account service on to the shared base model.
 */
using IxneVia.BL.Interfaces.AccountServices;
using IxneVia.Client.BL.BaseAdapters;

namespace IxneVia.Client.BL.RedditAdapters {
	public class RedditModel : ASBaseModel {
		public RedditModel(IAccountService service) : base(service) {
		}
	}
}
