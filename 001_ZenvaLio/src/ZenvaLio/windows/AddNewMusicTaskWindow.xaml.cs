/*
 * Page for creating or editing a music broadcast task. Its view model starts empty and is replaced
 * when navigation supplies a task, while a messenger message keyed HeaderChanged1 updates the
 * header text.
 */
using System;
using System.Windows.Controls;
using ZenvaLio.pages;
using sing_broadcast;
using sing_broadcast.Model;
using sing_broadcast.ViewModel;

namespace ZenvaLio.windows
{
    /// <summary>
    /// AddNewMusicTaskWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddNewMusicTaskWindow : Page, IBasePage
    {
        public AddNewMusicTaskWindow()
        {
            InitializeComponent();
            //歌曲数量与时长
            Messenger.Default.Register<string>(this, s => headerTb.Text = s, "HeaderChanged1");
            DataContext = new AddNewMusicTaskWindowVM(null);
        }

        public void SetExtraData(Object ExtraData)
        {
            // A non-null value that is not a BoardcastTaskModel becomes null through the as cast,
            // giving the same empty view model as the constructor.
            if (ExtraData != null)
                DataContext = new AddNewMusicTaskWindowVM(ExtraData as BoardcastTaskModel);
        }
    }
}
