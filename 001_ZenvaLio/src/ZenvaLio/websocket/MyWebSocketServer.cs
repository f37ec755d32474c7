/*
 * Relays WebSocket server events to a DubPage. Each override of the WebSocketSharp behavior starts
 * a new Task that passes a status text, or the received message data, to dubPage.showMsg. This way
 * the callback returns without waiting for the page.
 */
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;
using elteNia.pages;

namespace ZenvaLio.websocket
{
    class MyWebSocketServer : WebSocketBehavior
    {

        /// <summary>
        /// Must be assigned before the first event arrives, because each task dereferences it when
        /// it runs.
        /// </summary>
        public DubPage dubPage;

        protected override void OnClose(CloseEventArgs e)
        {
            Task task = new Task(() =>
            {
                this.dubPage.showMsg("客户端关闭链接");
            });
            task.Start();
        }

        protected override void OnError(ErrorEventArgs e)
        {
            Task task = new Task(() =>
            {
                this.dubPage.showMsg("客户端链接异常：" + e.Message);
            });
            task.Start();
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            Task task = new Task(() =>
            {
                this.dubPage.showMsg(e.Data);
            });
            task.Start();
        }

        protected override void OnOpen()
        {
            Task task = new Task(() =>
            {
                this.dubPage.showMsg("客户端打开链接");
            });
            task.Start();
        }
    }
}
