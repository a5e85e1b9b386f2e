using System.Linq;
using System.Web.Mvc;
using LORVIVIO.ToolsPortal.Controllers;
using LORVIVIO.ToolsPortal.ViewModels;
using Xunit;

namespace LORVIVIO.Tests.ToolsPortal
{
    public class ControllerTests
    {
        [Fact]
        public void UlogIndexWithoutJobShowsEmptyLogAndModelError()
        {
            UlogController controller = new UlogController();

            ViewResult result = Assert.IsType<ViewResult>(controller.Index("automation-host", null));

            UlogViewModel model = Assert.IsType<UlogViewModel>(result.Model);
            Assert.Null(model.Job);
            Assert.False(controller.ModelState.IsValid);
            Assert.Equal("Both ServerHost & JobId parameters must be provided", controller.ModelState[""].Errors.Single().ErrorMessage);
        }

        [Fact]
        public void AutomationWithoutServiceRedirectsToStatusPage()
        {
            ProjectController controller = new ProjectController();

            RedirectToRouteResult result = Assert.IsType<RedirectToRouteResult>(controller.Automation("gta5", null));

            Assert.Equal("AutomationStatus", result.RouteValues["action"]);
            Assert.Equal("gta5", result.RouteValues["projectRouteName"]);
        }
    }
}
