namespace WechatTest
{
    public partial class WechatWebRedirect
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
