/*
 * Stand-in for the maker's InstGlobal library: the answers of the account and licence service, each
 * with the text that the error pages show.
 */
using System.ComponentModel;

namespace InstGlobal
{
    public enum ErrCode
    {
        [Description("Операция выполнена успешно")]
        None,

        [Description("Неправильный адрес и/или пароль")]
        WrongCredentials,

        [Description("Пользователь с таким адресом уже зарегистрирован")]
        UserAlreadyExists,

        [Description("IP-адрес заблокирован. Ждите разблокировки")]
        BlockedIp,

        [Description("Нет связи с сервером")]
        NoServerConnection,

        [Description("Нет лицензий, которые можно активировать на этом компьютере")]
        CannotActivateThisHardware
    }
}
