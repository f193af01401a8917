/*
 * Controls the installer wizard. One instance of every page is built at start-up and kept in a
 * dictionary keyed by PageName. A page switch puts that page into the window's content, prepares
 * it on its own dispatcher, and runs its background work on a worker thread when it asks for it.
 * Errors from any page go through ErrorPage, which fills the shared error page with the sender and
 * details. The product and the login-page variant are fixed once, while the pages are built.
 */
using InstInterface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using InstHostWpf.Services;

namespace InstHostWpf.Forms
{
    public struct MessageStruct
    {
        public string Message { get; set; }
        public string ExternalLink { get; set; }
    }

    /*
     * PageControl - класс, ответственный за
     * порядок загрузки страниц и перенаправление
     * в случае успешного/неуспешного завершения
     *  
     * На странице ошибки можно вывести список ошибок, с возможностью
     * открыть URL в браузере.
     */

    public class PageControl
    {
        /// <summary>
        /// One instance per page, reused on every visit, so pages must reset their own state in
        /// Prepare.
        /// </summary>
        private Dictionary<PageName, IPage> pages;
        
        
        private InstallationWindow parent;
        /// <summary>
        /// Dispatcher of the current page, refreshed by SetCurrentPage and used to run Prepare.
        /// </summary>
        private Dispatcher dispatcher;
        private Dispatcher wDispatcher; //диспетчер потока, в котором находится окно (то есть синхронизированный)
        
        //Конструктор класа
        public PageControl(InstallationWindow parent, Dispatcher dispatcher)
        {
            this.parent = parent;
            // The window's dispatcher, used for every later change to parent.Content.
            this.wDispatcher = dispatcher;
         
            try
            {
                Logger.Write(Res.L95);
                pages = new Dictionary<PageName, IPage>();
                AddPages();
            }
            catch (Exception e)
            {
                Logger.Write(Res.L531, e);
            }
            
            // The wizard always opens on the welcome page, prepared with no parameter.
            SetCurrentPage(PageName.WelcomePage);
            this.CurrentPage.Prepare();
            parent.Content = this.CurrentPage;
        }

        public IPage CurrentPage{get; private set;}
        public PageName CurrentPageName { get; private set; }
        public IProductInstallInstruction CurrentProduct { get; private set; }

        /// <summary>
        /// Requests for the error page are ignored here; errors must go through ErrorPage so the
        /// page receives its details. The steps run in order: switch content, prepare with
        /// addParam, then optional DoWork off the UI thread.
        /// </summary>
        public async void NextPage(PageName page, Object addParam=null)
        {
            if (page != PageName.ErrorPage)
            {          
                SetCurrentPage(page);
                wDispatcher.Invoke(new Func<Object>(() => parent.Content = CurrentPage));   //переключаем страницу
                dispatcher.Invoke(new Action(() =>      //подготавливаем страницу (синхронизировано)
                {
                    this.CurrentPage.Prepare(addParam);
                }));
                if (this.CurrentPage.IsWorkNeeded())    //запускаем работника на странице
                {
                    await Task.Run(() =>
                    {
                        this.CurrentPage.DoWork();
                    });
                }
            }
        }

        //Переход к странице ошибки
        public async void ErrorPage(PageName sender, ErrorPageInfo info)
        {
            // Calls ResetState and SetError directly on the calling thread, before the optional
            // background work starts.
            SetCurrentPage(PageName.ErrorPage);
            ErrorPage page = this.CurrentPage as ErrorPage;

            if (page != null)
            {                
                wDispatcher.Invoke(new Func<Object>(() => parent.Content = page));  //переключаем на страницу ошибки (синхроно)
                page.ResetState(); //обновляем страницу (синхроно)
                page.SetError(info, sender);   //описание ошибки (сихнрно)
                if (page.IsWorkNeeded())  //запускаем работника (асинхронно)
                {
                    await Task.Run(() =>
                    {
                        page.DoWork();
                    });
                }
            }
        }
      
        //создать список страниц
        private void AddPages()
        {
            // The installation page is added first because it is the processor passed to
            // LoadSoftInstructions. The product loaded there is read by the login pages'
            // constructors, so it must exist before they are created.
            pages.Add(PageName.InstallationPage, new InstallationPage(this));            
            try
            {
                Logger.Write(Res.L97);
                InstructionLoader.GetInstance().LoadSoftInstructions((IProductInstallInstructionProcessor)pages[PageName.InstallationPage]);
            }
            catch (Exception e)
            {
                Logger.Write(Res.L690, e);
                this.parent.Close();
            }
            CurrentProduct = InstructionLoader.GetInstance().product;

            pages.Add(PageName.WelcomePage, new WelcomePage(this));
            pages.Add(PageName.SoftwareInspectionPage, new SoftwareInspectionPage(this));
            pages.Add(PageName.InstallPathPage, new InstallPathPage(this));
            pages.Add(PageName.SuccessPage, new SuccessPage(this));
            pages.Add(PageName.ErrorPage, new ErrorPage(this));
            pages.Add(PageName.ProductsPage, new ProductsPage(this));
            pages.Add(PageName.UninstallOptions, new UninstallOptions(this));
            // In the demo-with-license variant the demo login page is added and LicensePage is
            // not: LoginPageDemo never goes to the licence list.
            if (CurrentProduct.GetCustomParam(Res.L110) == Res.L106) //demo with free license start
            {
                pages.Add(PageName.RegistrationPage, new RegistrationPageDemo(this));
                pages.Add(PageName.LoginPage, new LoginPageDemo(this));
                AuthorizationService.GetInstance().DemoWithLicense = true;
            }
            else
            {
                // Both variants use RegistrationPageDemo; only the login page and the presence of
                // LicensePage differ.
                pages.Add(PageName.RegistrationPage, new RegistrationPageDemo(this));
                pages.Add(PageName.LoginPage, new LoginPage(this));
                pages.Add(PageName.LicensePage, new LicensePage(this));
            }
        }             

        //переключение на указанную страницу
        private void SetCurrentPage(PageName page)
        {
            Logger.Write(Res.L140 + page);  
            // Throws KeyNotFoundException for a page that was not registered, such as LicensePage
            // in the demo variant.
            this.CurrentPage = pages[page];
            this.dispatcher = ((Page)this.CurrentPage).Dispatcher;
            this.CurrentPageName = page;
        }

        /// <summary>
        /// Closes the installer window; pages call this when their set-up fails.
        /// </summary>
        public void Exit()
        {
            this.parent.Close();
        }
    }
}
