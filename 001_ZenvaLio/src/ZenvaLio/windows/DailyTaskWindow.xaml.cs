/*
 * Opens a window with two frames and hands the same optional task model to each page that loads in
 * them. On load, both frames navigate with the model as navigation extra data, and each frame's
 * LoadCompleted handler passes that data to the page through IBasePage.SetExtraData. The tab
 * control then starts on the second tab for a tone task and on the first tab otherwise. Exceptions
 * in these steps are swallowed.
 */
using ZenvaLio.model;
using ZenvaLio.pages;
using sing_broadcast.Model;
using System;
using System.Windows;

namespace ZenvaLio.windows
{
    /// <summary>
    /// DailyTaskWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DailyTaskWindow : Window
    {
        public BoardcastTaskModel boardcastTaskModel { get; set; }
        /// <summary>
        /// A null model leaves the tab selection as the XAML sets it; the model is stored before
        /// InitializeComponent, so it is there when Loaded fires.
        /// </summary>
        public DailyTaskWindow(BoardcastTaskModel model = null)
        {
            boardcastTaskModel = model;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // The model travels as navigation extra data and reaches the page only through the
                // LoadCompleted handlers below.
                this.frame2.Navigate(new Uri("/ZenvaLio;component/pages/AddNewVoiceTaskWindow.xaml", UriKind.RelativeOrAbsolute), boardcastTaskModel);
                this.frame1.Navigate(new Uri("/ZenvaLio;component/windows/AddNewMusicTaskWindow.xaml", UriKind.RelativeOrAbsolute), boardcastTaskModel);
                if (boardcastTaskModel == null)
                {
                    return;
                }
                else
                {
                    // IsTone true selects index 1 and false selects index 0.
                    if (boardcastTaskModel.IsTone)
                    {
                        tabControl.SelectedIndex = 1;
                    }
                    else
                    {
                        tabControl.SelectedIndex = 0;
                    }

                }
            }
            catch (Exception ee)
            {

            }



        }



        /// <summary>
        /// If the loaded content is not an IBasePage, the cast gives null and the resulting
        /// exception is caught here, so the page gets no data.
        /// </summary>
        private void frame1_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                (e.Content as IBasePage).SetExtraData(e.ExtraData);
            }
            catch (Exception ee)
            {

            }

        }

        private void frame2_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                (e.Content as IBasePage).SetExtraData(e.ExtraData);
            }
            catch (Exception ee)
            {

            }
        }
    }
}
