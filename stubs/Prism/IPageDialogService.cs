// Stand-in for Prism's Prism.Services.IPageDialogService: 001 only declares a field of this type.
namespace Prism.Services
{
    public interface IPageDialogService { }
}
