using Xunit;

namespace PelroZa.Tests
{
    public class ResultTests
    {
        /// <summary>
        /// Each Messages code has its own text, and a code with no case gets the default text.
        /// </summary>
        [Fact]
        public void GetResultGivesEachCodeItsText()
        {
            Assert.Equal("درخواست با موفقیت انجام شد", Result.GetResult(0));
            Assert.Equal("خطا در ارتباط با پایگاه داده، تنظیمات را چک کنید", Result.GetResult(1));
            Assert.Equal("اطلاعات در پایگاه داده به درستی وارد نشده اند", Result.GetResult(2));
            Assert.Equal("رکورد تکراری ارسال شده است", Result.GetResult(3));
            Assert.Equal("به دلیل وجود اطلاعات نامعتبر در کالاها یا کلیدهای سریع نمی توان گروه را فعال کرد", Result.GetResult(4));
            Assert.Equal("خطای ناشناخته", Result.GetResult(5));
        }
    }
}
