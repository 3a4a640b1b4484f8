using System.Windows;
using System.Xml.Serialization;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.Core.ViewModels
{
    public class WindowTwitterVideoUploadQuestionViewModel : BaseWindowViewModel
    {
        public WindowTwitterVideoUploadQuestionViewModel()
            : base("WindowTwitterVideoUploadQuestion", true)
        {

        }

    }
}
