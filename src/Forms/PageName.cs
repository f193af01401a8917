/*
 * Identifies each installer page by name, with Exit and Empty as two further values.
 */
namespace InstHostWpf.Forms
{
    public enum PageName
    {
        WelcomePage,
        SoftwareInspectionPage,
        RegistrationPage,
        InstallPathPage,
        LoginPage,
        LicensePage,
        UninstallOptions,
        InstallationPage,
        ProductsPage,
        ErrorPage,
        SuccessPage,
        Exit,
        Empty
    }
}
