namespace Obtanix.ToolKit
{
    /// <summary>
    /// Gives the Design Tools window of the design mode and its controller.
    /// </summary>
    public interface IDesignToolsFormService
    {
        DesignToolsForm GetDesignToolsForm();

        DesignToolsFormController GetDesignToolsFormController();

        DesignToolsForm CreateDesignToolsForm();
    }
}
