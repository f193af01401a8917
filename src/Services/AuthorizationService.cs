/*
 * Wraps SupportLib.UserOperations to sign users in or register them, find the sales this machine
 * may use and fetch the product license, all through one shared instance created on first use. The
 * constructor wires a chain of completion callbacks. A fetched user is stored to the registry, a
 * hardware file leads to a list of available sales, a single sale is chosen automatically and its
 * licenses requested, and a license may trigger a proxifier key request. Results surface in
 * ErrorCode, Accessibilities, ProductLicense and the product's custom params rather than as return
 * values. The callbacks read CurrentProductDescription or CurrentProduct, so these must be set
 * first.
 */
using System;
using System.Collections.Generic;
using InstGlobal;
using InstGlobal.UserAuth;
using InstHostWpf.Forms;
using InstInterface;
using InstResources;
using SupportLib;

namespace InstHostWpf.Services
{
    // Базирующийся на паттерне Singleton
    public class AuthorizationService
    {

        /// <summary>
        /// Holds the result of the last operation or callback; callers read it after a call to
        /// learn the outcome.
        /// </summary>
        public ErrCode ErrorCode { get; set; }
        public User LoggedUser { get; set; }
        /// <summary>
        /// Filled only when more than one sale is available, sorted by ascending cost, so the user
        /// can pick one to pass to GetLicenses.
        /// </summary>
        public List<SaleHardwareAccessibility>  Accessibilities { get; set; }
        public ILicense ProductLicense { get; private set; }
        private SupportLib.UserOperations userOperations;
        private IProductInstallInstruction product;
        private SaleDescription selectedSale;
        public bool DemoWithLicense { get; set; }

        /// <summary>
        /// Each read writes the embedded hidgen.exe resource again into a fixed subfolder of the
        /// temp directory, overwriting any earlier copy, and returns the file's full path.
        /// </summary>
        private string HidGenPath
        {
            get
            {
                var resource = ResourcesProvider.GetResource(@"!hidgen.exe");
                var dirname = $@"{System.IO.Path.GetTempPath()}\EFS_Software";
                var fname = $@"{dirname}\hidgen.exe";

                if (!System.IO.Directory.Exists(dirname))
                {
                    System.IO.Directory.CreateDirectory(dirname);
                }

                System.IO.File.WriteAllBytes(fname, resource);

                return fname;
            }
        }

        private AuthorizationService()
        {
            try
            {
                Logger.Write("AuthorizationService - Начало инициализации");
                userOperations = new SupportLib.UserOperations();
                userOperations.Init();
                SupportLib.UserAreaFunctions.Instance.NeedTraceRequests = EntryPoint.NeedTraceRequests;
                // On failure only ErrorCode changes. On success, the credentials are stored per
                // manufacturer, locale and product name and old key files are cleared. When
                // DemoWithLicense is set, a demo sale is also requested on a pool thread without
                // waiting for it.
                userOperations.GetUserDone = (user, errCode) =>
                {
                    if (user == null || errCode != ErrCode.None)
                    {
                        ErrorCode = errCode;
                        return;
                    }

                    UserAuthInfo.StoreAuthInfoToRegistry(
                        CurrentProductDescription.Manufacturer, CurrentProductDescription.Locale,
                        CurrentProductDescription.Name, user);
                    
                    DeleteOldLicense();

                    if (DemoWithLicense)
                    {
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            userOperations.AddDemoSaleForUser(user, CurrentProductDescription.Locale, CurrentProductDescription.TypeID);
                        });
                    }
                };
                userOperations.CreateHardwareFileDone = (fileContent) =>
                {
                    // The previous choice is cleared first so that a new hardware file never
                    // reuses a sale from an earlier request; empty content ends the chain here.
                    selectedSale = null;
                    if (string.IsNullOrEmpty(fileContent)) return;
                    userOperations.GetAvailableSales(LoggedUser, CurrentProductDescription, fileContent);
                };
                userOperations.GetAvailableSalesDone = (accessibilities, errCode) =>
                {
                    ErrorCode = errCode;
                    if (errCode != ErrCode.None) return;
                    

                    // Zero sales means this hardware cannot be activated. A single sale is chosen
                    // without asking, written to the registry, and its licenses are requested at
                    // once.
                    if (accessibilities.Count == 0)
                    {
                        ErrorCode = ErrCode.CannotActivateThisHardware;
                    }
                    else
                    {
                        if (accessibilities.Count == 1)
                        {
                            selectedSale = accessibilities[0].Sale;
                            WriteSaleIdToRegistry(selectedSale);
                            userOperations.GetLicenses(LoggedUser, CurrentProductDescription, accessibilities[0]);
                        } else if (accessibilities.Count > 1)
                        {
                            Accessibilities = accessibilities;
                            // Sorts ascending by Cost, so costs 30, 10 and 20 become 10, 20 and
                            // 30.
                            Accessibilities.Sort((item1, item2) => item1.Cost - item2.Cost);
                        }
                    }

                
                };
                userOperations.AddDemoSaleDone = (user, result, error) =>
                {
                    ErrorCode = error;
                };
                
                userOperations.GetLicensesDone = (license, errCode) =>
                {
                    ErrorCode = errCode;
                    // ErrorCode is copied even when no license came back. The proxifier key is
                    // requested for the same sale that was chosen before.
                    if(license == null) return;
                    ProductLicense = license;

                    if (CurrentProduct.GetCustomParam(ProductDescCustomParams.TAKE_PROXIFIERS) == "true")
                    {
                        userOperations.GetProxifierLicenseKey(LoggedUser, selectedSale);                       
                    }
                };
                userOperations.GetProxifierLicenseKeyDone = (proxifierKey) =>
                {
                    if (string.IsNullOrEmpty(proxifierKey)) return;
                    CurrentProduct.AddCustomParam(ProductDescCustomParams.PROXIFIERS_KEY, proxifierKey);
                };

            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the instance still exists with whatever
                // callbacks were wired before the exception.
                Logger.Write(@"AuthorizationService() : ", ex);
            }
        }

        public InstInterface.IProductInstallInstruction CurrentProduct
        {
            get => product;
            // Null is ignored, and the description is kept in step with the product.
            set
            {
                if (value != null)
                {
                    product = value;
                    CurrentProductDescription = product.ProductDescription;
                }
                    
            }
        }

        public ProductDescription CurrentProductDescription { get; set; }

        private static AuthorizationService instance;

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        public static AuthorizationService GetInstance() => instance ?? (instance = new AuthorizationService());

        /// <summary>
        /// Returns false when no user is signed in or when the request throws. True only means no
        /// exception was raised; the sales and the license arrive through the callbacks.
        /// </summary>
        public bool GetLicense()
        {
            try
            {
                if (LoggedUser == null) return false;

                var hidGenFname = HidGenPath;
                try
                {
                    userOperations.CreateHardwareFile(hidGenFname);
                }
                finally
                {
                    try
                    {
                        var hidGenFolder = System.IO.Path.GetDirectoryName(hidGenFname);
                        if (hidGenFolder != null && System.IO.Directory.Exists(hidGenFolder))
                        {
                            System.IO.Directory.Delete(hidGenFolder, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write($@"Ошибка при удалении временной папки {ex}", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(@"Запрос лицензии не удался", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Used when the user picks one of several Accessibilities; it records the sale the same
        /// way the single-sale callback path does.
        /// </summary>
        public void GetLicenses(SaleHardwareAccessibility accessibility)
        {
            selectedSale = accessibility.Sale;
            WriteSaleIdToRegistry(selectedSale);
            userOperations.GetLicenses(LoggedUser, CurrentProductDescription, accessibility);

        }

        public void Authorize(User user)
        {
            try
            {
                Logger.Write(@"AuthorizationService.Authorize()");
                // A pending error from UserAreaFunctions is reported as it is, and GetUser is not
                // called.
                if (SupportLib.UserAreaFunctions.Instance.Error != null)
                {
                    ErrorCode = SupportLib.UserAreaFunctions.Instance.Error.Value;
                    return;
                }

            
                // Reset so that LoggedUser is set only if ErrorCode is still None after GetUser,
                // meaning no error such as one set by GetUserDone was reported during the call.
                ErrorCode = ErrCode.None;
            
                userOperations.GetUser(user);
                if (ErrorCode == ErrCode.None)
                {
                    LoggedUser = user;
                }
            }
            catch (Exception ex)
            {
                Logger.Write("AuthorizationService.Authorize() error", ex);
            }
        }

        /// <summary>
        /// Relies on MailAddress throwing on a bad address: "user@host" passes, while "user" or an
        /// empty string is logged and returns false.
        /// </summary>
        public bool IsCorrectEmail(string email)
        {
            try
            {
                new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch (Exception exception)
            {
                Logger.Write(string.Empty, exception);
                return false;
            }
        }

        /// <summary>
        /// Reads the locale from the product, which must be set. An exception is logged and leaves
        /// LoggedUser as it was.
        /// </summary>
        public void Registration(User user)
        {
            try
            {
                Logger.Write(@"AuthorizationService.Registration()");
                ErrorCode = ErrCode.None;
                userOperations.RegisterDemoUser(user, product.ProductDescription.Locale);
                if (ErrorCode == ErrCode.None)
                {
                    LoggedUser = user;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(@"Регистрация не удалась", ex);
            }
        }

        public void DeleteOldLicense()
        {
            // Runs only when the product asks for old keys to be taken and at least one other
            // installed product is known.
            if (CurrentProduct == null) return;
            if (CurrentProduct.GetCustomParam(ProductDescCustomParams.TAKE_OLD_KEY) != "true") return;
            if (InstructionLoader.GetInstance().OtherProducts.Count == 0) return;
            Logger.Write("Удаляем ключи предыдущих версий");
            // Deletion runs on a separate thread and the method returns at once, so callers cannot
            // wait for it.
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    foreach (var product in InstructionLoader.GetInstance().OtherProducts)
                    {
                        // Each other product's install folder is searched recursively for *.key
                        // files. An error on one file or one folder is logged and the rest
                        // continue.
                        string key = product.InstallDir.ToLower();
                        try
                        {
                            var files = System.IO.Directory.GetFiles(key, "*.key",
                                System.IO.SearchOption.AllDirectories);

                            for (var i = 0; i < files.Length; i++)
                            {
                                try
                                {
                                    System.IO.File.Delete(files[i]);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Write($"Ошибка при удалении: {ex} {files[i]}", ex);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Write(
                                $@"Exception: {ex} in ({product})\nпапка по умолчанию - '{key}' очищена от файлов *.key",
                                ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write($"Ошибка при удалении: {ex}", ex);
                }
                Logger.Write("Ключи удалены");
            });
            thread.Start();
        }

        private void WriteSaleIdToRegistry(SaleDescription saleDescription)
        {
            try
            {
                // Stores one value per locale, product name and version under the current user's
                // hive; the key is opened writable, or created if it is absent.
                string keyPath =
                    $@"Software\DALREVO\{CurrentProductDescription.Locale}\{CurrentProductDescription.Name}\{CurrentProductDescription.Version}";
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyPath, true) ??
                                 Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyPath))
                {
                    if (key != null)
                    {
                        key.SetValue("SaleId", saleDescription.Id);
                    }
                }
                // The same Id is copied onto the product when one is set, so later steps can read
                // it without going to the registry.
                if (product != null)
                {
                    product.SaleId = saleDescription.Id;
                }
            }
            catch (Exception e)
            {
                Logger.Write("Error in writing SaleId to registry" + e, e);
            }
        }
    }
}
