/*
 * Holds one StrResources instance, created with the object, and exposes it through a read-only
 * property.
 */
using System.Windows.Threading;
using Ralvirix.PrintDialogParts.Strings;

namespace Ralvirix.ClientPortal.PrintDialogParts {
	internal class LocalizedStrings {
		public StrResources LocalizedResources {
			get { return localizedresources; }
		}
		StrResources localizedresources = new StrResources();
	}
}
