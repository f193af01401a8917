/*
 * Checks the system against the current product's requirements and decides which wizard page comes
 * next. The constructor points the shared RequirementService at the loaded instruction and sets
 * its Defined callback. That callback records every requirement that is not met into the messages
 * list and clears IsSuccess. DoWork starts the check and picks the next page from the
 * instruction's status. It then moves straight on, or shows an error page listing the failed
 * checks with a button to continue anyway. Prepare must reset the shared flag and list before each
 * run.
 */
using InstHostWpf.Services;
using System.Collections.Generic;
using System.Windows.Controls;
using InstInterface;
using InstInterface.Requirements;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Страница проверки программной конфигурации.
    /// </summary>
    public partial class SoftwareInspectionPage : Page, IPage
    {
        /// <summary>
        /// Контроллер страниц.
        /// </summary>
        private PageControl control;

        /// <summary>
        /// Идентификатор страницы.
        /// </summary>
        private PageName id;

        /// <summary>
        /// Сервис проверки требований.
        /// </summary>
        private RequirementService service;

        /// <summary>
        /// Все ли проверки прошли успешно.
        /// </summary>
        private bool IsSuccess = true;

        /// <summary>
        /// Сообщения об ошибках.
        /// </summary>
        private List<MessageStruct> messages;

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        private SoftwareInspectionPage()
        {
            // Used only through the public constructor, which also sets the controller and the
            // service.
            InitializeComponent();

            title.Text = "Выполняется проверка";
        }

        /// <summary>
        /// Инициализация страницы.
        /// </summary>
        /// <param name="control"> контроллер страниц.</param>
        public SoftwareInspectionPage(PageControl control) : this()
        {
            this.control = control;

            id = PageName.SoftwareInspectionPage;

            messages = new List<MessageStruct>();

            // The service is a shared instance, so the Soft list and the Defined callback set
            // below replace any earlier ones.
            service = RequirementService.GetInstance();

            IProductInstallInstruction product = InstructionLoader.GetInstance().product;

            // Only the product from the loaded instruction is checked.
            service.Soft = new List<IProductInstallInstruction>() { product };
            // The callback only ever sets IsSuccess to false, so a failure would remain after a
            // repeat run unless Prepare sets it back to true.
            service.Defined = delegate
            {
                // проходим по всем требованиям и смотрим какие из них не прошли проверку.
                foreach (ProductRequirement requirement in service.Requirements)
                {
                    if (requirement.IsAvailable == false)
                    {
                        IsSuccess = false;
                        messages.Add(new MessageStruct()
                        {
                            Message = requirement.WarningText,
                            ExternalLink = requirement.ExternalLink
                        });
                    }
                }
            };
        }

        /// <summary>
        /// Выполняет необходимую работу.
        /// </summary>
        public void DoWork()
        {
            // Emptied so that a repeated run does not list the same failed checks twice.
            messages.Clear();
            // сервис проверки нужен при обновлении и при установке новой программы. Поэтому выделяем его также в начале, чтобы не делать вид, что выполняются проверки.
            service?.Define();

            IProductInstallInstruction product = InstructionLoader.GetInstance().product;

            // Stays Empty when the status matches none of the cases below.
            PageName nextPage = PageName.Empty;

            // выбираем дальнейшую страницу.
            if (product.Status == ProductInstructionStatusEnum.Install)
            {
                nextPage = PageName.InstallPathPage;
            }
            else if (product.Status == ProductInstructionStatusEnum.Update)
            {
                nextPage = PageName.LoginPage;
            }
            else if (product.Status == ProductInstructionStatusEnum.Unknown)
            {
                nextPage = PageName.ProductsPage;
            }
            else if (product.Status == default(ProductInstructionStatusEnum))
            {
                // Checked last, so it only matters when the enum's zero value is none of the three
                // statuses above; that case also goes to sign-in.
                nextPage = PageName.LoginPage;
            }

            // если все прошло успешно, перекидываем на другую страницу.
            if (IsSuccess == true)
            {
                // If every check passed but no next page was chosen, the wizard stays here.
                if (nextPage != PageName.Empty)
                {
                    control.NextPage(nextPage);
                }
            }
            else // если есть непройденные проверки, слать с кнопкой "далее".
            {
                // The error page receives this same list object, not a copy, and its continue
                // button goes to the same next page that success would have chosen.
                control.ErrorPage(id, new ErrorPageInfo()
                {
                    Title = "Не пройдены следующие проверки:",
                    IsManyMessages = true,
                    IsRepeatable = true,
                    Messages = messages,
                    AdditionalButtonName = "Продолжить",
                    AdditionalButtonAction = delegate { Logger.Write("Переход на страницу " + nextPage); control.NextPage(nextPage); }
                });
            }
        }

        /// <summary>
        /// Возвращает true если необходимо выполнить работу.
        /// </summary>
        /// <returns> true если необходимо выполнить работу.</returns>
        public bool IsWorkNeeded() => true;

        /// <summary>
        /// Выдает сигнал о необходимости ставить процесс на паузу.
        /// </summary>
        public void Pause()
        {
        }
        
        /// <summary>
        /// Выдает сигнал о необходимости продолжить процесс.
        /// </summary>
        public void Continue()
        {
        }

        /// <summary>
        /// Готовит страницу к загрузке.
        /// </summary>
        /// <param name="param"> параметры, которые были переданы со страницы, с которой был переход.</param>
        public void Prepare(object param = null)
        {
            // Resets the result before each visit; DoWork reads it after the check.
            IsSuccess = true;
            messages.Clear();
        }
    }
}
