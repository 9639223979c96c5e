/*
 * Represents an image-grab node: on top of the TCP context handed to the base class, it opens a
 * WCF channel back to the node and forwards every IImageServer call over that channel. The
 * constructor sets a one-minute timeout, hooks keep-alive to Keep, and tries to connect once. Each
 * forwarding method first calls CheckWCF, which passes when the channel is connected, reconnects
 * under a lock when it is faulted, and otherwise returns an error. Exceptions become ActionResult
 * code -1, and the out values keep their preset defaults. When the node's connection closes,
 * keep-alive is unhooked and the WCF client is disposed.
 */
using DaldeZo.Core.ImageGrab;
using DaldeZo.Common.MessageBus;
using DaldeZo.Common.MessageBus.Messages;
using System;
using SysaLix.Service;
using SysaLix.Common;
using DaldeZo.Network.WCF;
using System.Drawing;
using DaldeZo.Common.Dto;
using DaldeZo.Network;
using System.ComponentModel.Design;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    public class ImageGrabNodeClient:NodeClientBase,IImageServer
    {
        /// <summary>
        /// Also serves as the lock object for reconnecting in CheckWCF.
        /// </summary>
        private readonly Client<IImageServer> _wcfClient;
        private readonly BoardSide _boardSide;
        private readonly NodeClientContext _tcpClient;

        /// <summary>
        /// The base class gets a node type derived from the side: Left gives GyroscopeLeft, and any
        /// other side gives GyroscopeRight.
        /// </summary>
        public ImageGrabNodeClient(NodeClientContext client, BoardSide boardSide)
            : base(client, boardSide == BoardSide.Left?NodeType.GyroscopeLeft : NodeType.GyroscopeRight)
        {
            _tcpClient = client;
            _boardSide = boardSide;
            _wcfClient = new Client<IImageServer>();
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            _wcfClient.KeepAlive += ClientKeepAlive;
            // Set only from this first attempt; later reconnects in CheckWCF do not update it.
            ChannelConnected = Connect();
        }

        private ActionResult Connect()
        {
            return _wcfClient.Connect(GetUri());
        }
        
        public bool ChannelConnected { get; set; }
        /// <summary>
        /// Returns false for every message.
        /// </summary>
        protected override bool HandleMessage(IMessage message)
        {
            return false;
        }
        /// <summary>
        /// Calls the proxy only while connected and swallows any error, so keep-alive ticks never
        /// throw.
        /// </summary>
        public void Keep()
        {
            try
            {
                if (_wcfClient.ChannelState == ChannelState.Connected)
                    _wcfClient.Proxy.Keep();
            }
            catch
            {
            }
        }

        private void ClientKeepAlive(object sender, EventArgs e)
        {
            try
            {
                Keep();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The node's connection is gone: its WCF channel and keep-alive timer go with it.
        /// </summary>
        protected override void OnClientClosed(object sender, EventArgs e)
        {
            _wcfClient.KeepAlive -= ClientKeepAlive;
            _wcfClient.Dispose();
        }

        /// <summary>
        /// Every forwarding method below follows this pattern: check or restore the channel, call
        /// the proxy, and turn exceptions into a -1 result.
        /// </summary>
        public ActionResult StartGrab()
        {
            try
            {
                ActionResult action = CheckWCF();
                // ActionResult converts to bool here, so a failed check is returned unchanged.
                if (!action) return action;
                return _wcfClient.Proxy.StartGrab();
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult StopGrab()
        { 
            try
            {
                ActionResult action = CheckWCF();
                if (!action) return action;
                return _wcfClient.Proxy.StopGrab();
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult GetThumbnail(string boardId, out byte[] jpegData)
        {
            // Preset so the out value stays null when the check fails or the call throws.
            jpegData = null;
            try
            {
                ActionResult action = CheckWCF();
                if (!action) return action;
                return _wcfClient.Proxy.GetThumbnail(boardId, out jpegData);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult QueryBoardId(DateTime triggerStartTime, DateTime triggerEndTime, out string boardId)
        {
            boardId = null;
            try
            {
                ActionResult action = CheckWCF();
                if (!action) return action;
                return _wcfClient.Proxy.QueryBoardId(triggerStartTime, triggerEndTime, out boardId);
            }
            catch(Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult LoadBoard(string boardId, Rectangle outbox, float angle, out int totalBlocks)
        {
            totalBlocks = 0;
            try
            {
                ActionResult action = CheckWCF();
                if (!action) return action;
                return _wcfClient.Proxy.LoadBoard(boardId,outbox,angle, out totalBlocks);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult CancelLoadBoard(string boardId)
        {
            try
            {
                ActionResult action = CheckWCF();
                if (!action) return action;
                return _wcfClient.Proxy.CancelLoadBoard(boardId);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult PopGrid(string boardId, out ImageServerBlock grid, out bool isFinished)
        {
            // Default block and isFinished false are what callers see on failure.
            grid = default(ImageServerBlock);
            isFinished = false;
            try
            {
                ActionResult action = CheckWCF();
                if (!action) return action;
                return _wcfClient.Proxy.PopGrid(boardId, out grid, out isFinished);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult GetStatus(string boardId, out int totalBlocks, out int queueLen)
        {
            totalBlocks = 0;
            queueLen = 0;
            try
            {
                ActionResult action = CheckWCF();
                if (!action) return action;
                return _wcfClient.Proxy.GetStatus(boardId, out totalBlocks, out queueLen);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult GetThumbnailUncPath(string boardId, out string thumbnailFilePath)
        {
            thumbnailFilePath = null;
            try
            {
                ActionResult action = CheckWCF();
                if (!action) return action;
                return _wcfClient.Proxy.GetThumbnailUncPath(boardId, out thumbnailFilePath);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// Connected passes at once. Faulted takes the lock and checks again, because another
        /// caller may already have reconnected, and only then calls Connect. Any other state
        /// returns -1 without trying to connect.
        /// </summary>
        private ActionResult CheckWCF()
        {
            if (_wcfClient.ChannelState == ChannelState.Connected) return ActionResult.OK;
            else if (_wcfClient.ChannelState == ChannelState.Faulted)
            {
                lock (_wcfClient)
                {
                    if (_wcfClient.ChannelState == ChannelState.Connected) return ActionResult.OK;
                    else return Connect();
                }
            }
            else return new ActionResult(-1, "未建立WCF通道");
        }
        public string GetUri()=> $"net.tcp://{_tcpClient.ClientAddress}:{(_boardSide == BoardSide.Left ? 6000 : 6001)}/ImageServer";
    }
}
