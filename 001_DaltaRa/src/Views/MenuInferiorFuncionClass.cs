/*
 * A plain data holder describing one bottom-menu entry: id, item type, name, link and a
 * functionality code.
 */
using Xamarin.Forms.Internals;

namespace DaltaRa.Views
{
	[Preserve(AllMembers = true)]
	public class MenuInferiorFuncionClass
	{
		public int menuId { get; set; }
		public string tipoItem { get; set; }
		public string nombre { get; set; }
		public string link { get; set; }
		public int funcionalidad { get; set; }
	}
}
