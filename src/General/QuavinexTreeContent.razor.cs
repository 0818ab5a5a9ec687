/*
 * Holds the parameters for a titled section that wraps child content. The opened flag defaults to
 * true, and the container CSS class has a default value. Each instance gets a fresh Guid as its
 * accordion id.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Newtonsoft.Json;
using Client.Components.Utilities;
using Client.Services;
using Client.Components.Resources;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;


namespace Client.Components.General;

public partial class QuavinexTreeContent : ComponentBase
{
	[Parameter]
	public RenderFragment ChildContent { get; set; }
	[Parameter]
	public string Title { get; set; }
	[Parameter]
	public bool TreeViewOpened { get; set; } = true;
	[Parameter]
	public string AccordionContainerCssClass { get; set; } = "fs-7 ps-10 mt-4";
	[Inject]
	private IStringLocalizer<Resource> Localizer { get; set; }
	[Inject]
	PermissionManager permissionManager { get; set; }
	[Inject]
	private NavigationManager Navigation { get; set; }
	[Inject]
	private ShortcutManager ShortcutManager { get; set; }
	[Inject]
	private LoadingManager LoadingManager { get; set; }
	/// <summary>
	/// A new value for every component instance, so two sections on one page never share an id.
	/// </summary>
	Guid AccordionId = Guid.NewGuid();

}
