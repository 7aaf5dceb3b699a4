/*
 * Checks the developer tools of the booted game: the developer controller and command lines, F12
 * screenshots, the log store with its log layer, and the TCP debug link's heartbeat and close
 * handling. The command tests boot through StartOnSelviren, which clears the logger and command
 * table, starts the game on a developer host and gathers log text into the static logs list.
 * ConnectTool puts the debug server on a free loopback port and connects a plain TcpClient as the
 * tool; WaitClosed then runs frames until that channel reports it closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    public class DevToolsTests
    {
        /// <summary>
        /// Log text heard since the last StartOnSelviren, searched for command output and refusals.
        /// </summary>
        static readonly List<string> logs = new List<string>();

        /// <summary>A start on a developer's machine (config BuildHost), with a fresh process's debug system.</summary>
        static void StartOnSelviren()
        {
            // Clearing the logger and command table acts as a new process's debug system, so the
            // controller registers its commands again.
            DebugSystem.logger.Cleanup();
            DebugSystem.devCommandManager.commands.Clear();
            // The BuildHost config on host SELVIREN is what the first test expects to bring up
            // SelvirenDevController.
            ServicesWorld.StartGame(null, "BuildHost", "SELVIREN");
            // The list is emptied and the handler added after the boot, so boot lines are not in
            // it.
            logs.Clear();
            EngineLoop.Logged += (text, trace, type) => logs.Add(text);
        }

        static void Type(string commandLine)
        {
            // Sends the same ExecuteCommandLine message a typed line would.
            GameSystem.Dispatch(new DevCommandManager.ExecuteCommandLine { commandLine = commandLine });
        }

        [Fact]
        public void The_developer_controller_answers_its_request_later_and_runs_a_typed_command()
        {
            StartOnSelviren();
            Assert.NotNull(GameSystem.FindModule<SelvirenDevController>());

            SelvirenDevController.Request01 reply = null;
            GameSystem.Request(new SelvirenDevController.Request01 { String01 = "ping" }, r => reply = r);
            // The reply should come between 170 and 190 frames: none after 170, the echoed string
            // after 20 more.
            World.Frames(170);
            Assert.Null(reply);
            World.Frames(20);
            Assert.Equal("ping", reply.String01);

            // The three words are parsed as int, bool and string and logged by Command02, the bool
            // printed as True.
            Type("Command01 7 true hi");
            Assert.Contains("SelvirenDevController.Command02(): 7 / True / hi", logs);
        }

        [Fact]
        public void Command_lines_split_on_blanks_match_without_case_and_are_refused_on_wrong_arguments()
        {
            StartOnSelviren();

            // Tabs and runs of spaces split like a single blank, and lowercase command01 still
            // matches.
            Type("command01\t 3  false   x");
            // A non-integer first argument, a missing third one and an unknown command each log a
            // refusal and run nothing.
            Type("Command01 seven true hi");
            Type("Command01 7 true");
            Type("Command03");

            Assert.Equal(new[] { "SelvirenDevController.Command02(): 3 / False / x" }, logs.Where(l => l.StartsWith("SelvirenDevController.")));
            Assert.Contains("Command(Command01) requires Int parameter(1) but \"seven\" passed", logs);
            Assert.Contains("Command(Command01) requires 3 parameters but \"2\" passed", logs);
            Assert.Contains("DevCommandManager.Execute(): No Such Command: Command03", logs);
        }

        [Fact]
        public void F12_writes_a_numbered_screenshot_into_the_save_folder_and_hands_on_its_bytes()
        {
            DebugSystem.devCommandManager.commands.Clear();   // a fresh process's commands: none of an earlier start's controller
            World.StartGame();
            World.UntilMap();
            var shots = new List<DevCommandManager.Screenshot>();
            GameSystem.s_instance.RegisterHandler<DevCommandManager.Screenshot>(m => shots.Add(m), null, HandlerPriority.Initial);

            // Each press waits up to 60 frames for its message before the next, so the names come
            // numbered in order, 0000 then 0001.
            Input.SimulateKey(KeyCode.F12);
            World.Until(() => shots.Count == 1, 60);
            Input.SimulateKey(KeyCode.F12);
            World.Until(() => shots.Count == 2, 60);

            Assert.Equal(new[] { "Screenshot0000.png", "Screenshot0001.png" }, shots.Select(s => s.fileName));
            Assert.All(shots, s => Assert.NotNull(s.data));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Screenshot0001.png")));
        }

        [Fact]
        public void Log_lines_are_kept_in_the_last_200_and_shown_by_the_log_layer()
        {
            DebugSystem.logger.Cleanup();
            World.StartGame();
            var storage = DebugSystem.logger.FindLogger<StorageLogger>();
            for (int i = 0; i < 250; i++) DebugSystem.Log("line " + i);
            Debug.LogWarning("from the engine");   // a retail build takes in no engine lines

            Assert.Equal(200, storage.Logs.EnableCount);
            Assert.Equal("line 50", storage.Logs[0]);
            Assert.Equal("line 249", storage.Logs[199]);

            // The log layer's text list shows the same 200 lines once it has had a frame.
            UIELayerManager.SetVisible("Log", true);
            World.Frames(1);
            var list = UnityEngine.Object.FindObjectOfType<UITextList>();
            Assert.Equal(200, list.lines.Count);
            Assert.Equal("line 249", list.lines.Last());

            // With the debug menu, lines also go to the engine console and engine lines are taken in: each is kept once.
            DebugSystem.logger.EnableUnityLogToConsole = DebugSystem.logger.EnableLogCapture = true;
            DebugSystem.Log("once");
            Debug.LogWarning("from the engine");
            DebugSystem.logger.EnableUnityLogToConsole = DebugSystem.logger.EnableLogCapture = false;
            // The three newest entries show "once" and the engine warning each stored a single
            // time.
            Assert.Equal(new[] { "line 249", "once", "from the engine" }, new[] { storage.Logs[197], storage.Logs[198], storage.Logs[199] });
        }

        // The debug link: a tool connected to the game's debug server channel.
        static TcpChannel ConnectTool(out TcpClient tool)
        {
            World.StartGame();
            var server = DebugSystem.debugServerChannel;
            // Listening stops, and a listener on port 0 gets a free loopback port that is released
            // and given to the debug server.
            server.StopListen();
            server.To_UseHeartBeat = true;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            TcpChannel accepted = null;
            // The Accepted message tagged DebugServer hands over the channel made for the tool.
            GameSystem.s_instance.RegisterHandler<TcpChannelListener.Accepted>(m => accepted = m.TheChannel, "DebugServer");

            Assert.True(server.InitiateListen(port));
            // The tool connects only once the server can take connections.
            World.Until(() => server.IsNotificationCapable);
            tool = new TcpClient();
            tool.Connect(server.Address, server.Port);
            World.Until(() => accepted != null);
            return accepted;
        }

        static TcpChannel.Closed WaitClosed(TcpChannel channel)
        {
            TcpChannel.Closed closed = null;
            // The handler is keyed to this channel, so only its own close is heard.
            GameSystem.s_instance.RegisterHandler<TcpChannel.Closed>(m => closed = m, channel);
            World.Until(() => closed != null);
            return closed;
        }

        [Fact]
        public void Debug_link_sends_heartbeats_and_drops_a_tool_that_sends_none()
        {
            TcpChannel channel = ConnectTool(out TcpClient tool);
            // Heartbeats every 0.05 s and a 0.5 s timeout; the tool never answers, so the channel
            // drops it within about half a second.
            channel.To_HeartBeatInterval = 0.05f;
            channel.To_HeartBeatTimeout = 0.5f;
            var packet = new Packet();
            packet.Writer.Write(42);
            Assert.True(channel.Send(packet));

            var reader = new BinaryReader(tool.GetStream());
            // One int sent: the tool reads a length of 4 before the 42 itself.
            Assert.Equal(4, reader.ReadInt32());
            Assert.Equal(42, reader.ReadInt32());
            var closed = WaitClosed(channel);
            Assert.Equal(-1, reader.ReadInt32());   // a heartbeat reached the tool

            Assert.False(closed.Gracefully);
            Assert.Equal("No Heartbeat", closed.CloseString);
            Assert.False(channel.IsOpened);
            tool.Close();
        }

        [Fact]
        public void Debug_link_closes_gracefully_on_the_tools_close_signal()
        {
            TcpChannel channel = ConnectTool(out TcpClient tool);
            // The tool writes -2 as a raw 4-byte int, the close signal, which should close the
            // channel gracefully.
            tool.GetStream().Write(BitConverter.GetBytes(-2), 0, 4);

            var closed = WaitClosed(channel);
            Assert.True(closed.Gracefully);
            Assert.False(channel.IsOpened);
            tool.Close();
        }
    }
}
