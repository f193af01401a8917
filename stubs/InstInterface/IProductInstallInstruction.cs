/*
 * Stand-in for the maker's InstInterface library: the product's install instruction that the host
 * loads, with only the members that the host calls.
 */
using System.Collections.Generic;
using InstInterface.Requirements;

namespace InstInterface
{
    /// <summary>
    /// Инструкция установки продукта.
    /// </summary>
    public interface IProductInstallInstruction
    {
        ProductDescription ProductDescription { get; }

        ProductInstructionStatusEnum Status { get; set; }

        /// <summary>
        /// The host side that receives progress, errors and the end of the run.
        /// </summary>
        IProductInstallInstructionProcessor InstructionProcessor { get; set; }

        bool OnlyUpdateOldVersion { get; }

        /// <summary>
        /// The installed version that an update replaces.
        /// </summary>
        ProductDescription UpdatedProduct { get; set; }

        bool UninstallIsDeleteFromAppData { get; set; }

        bool UninstallIsDeleteFromProgramFiles { get; set; }

        List<ILicense> Licenses { get; }

        int SaleId { get; set; }

        /// <summary>
        /// Shortcut names with the paths they point to.
        /// </summary>
        Dictionary<string, string> ProductShortcuts { get; }

        /// <summary>
        /// Returns the param's value, or null when it is not set.
        /// </summary>
        string GetCustomParam(string name);

        void AddCustomParam(string name, string value);

        List<ProductRequirement> GetRequirements();

        ProcessDescription GetRunAfterProcess();

        /// <summary>
        /// Runs the install, update or uninstall; ends with InstallProcessDone or InstallProcessError.
        /// </summary>
        void DoActions();

        /// <summary>
        /// Undoes what DoActions did and ends with InstallProcessDone(false).
        /// </summary>
        void RollbackActions();
    }
}
