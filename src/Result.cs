/*
 * Turns an integer result code into a Persian-language status message by casting it to the
 * Messages enum.
 */
namespace PelroZa
{
    public static class Result
    {
        public static string GetResult(int res)
        {
            // Casting any int to the enum succeeds even when no member has that value.
            switch ((Messages)res)
            {
                case Messages.Done:
                    return "درخواست با موفقیت انجام شد";
                case Messages.CannotAccessSQL:
                    return "خطا در ارتباط با پایگاه داده، تنظیمات را چک کنید";
                case Messages.DataInTabelisNotCorrect:
                    return "اطلاعات در پایگاه داده به درستی وارد نشده اند";
                case Messages.DuplicateLogReceived:
                    return "رکورد تکراری ارسال شده است";
                case Messages.CannotaddKey:
                    return "به دلیل وجود اطلاعات نامعتبر در کالاها یا کلیدهای سریع نمی توان گروه را فعال کرد";
                // Unmatched or undefined codes all fall through here to a generic unknown-error
                // message.
                default:
                    return "خطای ناشناخته";
            }
        }
    }
}
