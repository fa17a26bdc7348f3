/*
 * Holds named device commands with their arguments in a FIFO queue for a worker thread to run
 * later. Add and GetFirst both take the queue's private lock, so producers and the consumer can
 * use it from different threads. A command whose name is already queued replaces the queued entry
 * in its old position. The exception is "cmdFB", which is always appended, so every one of those
 * is kept and run in order.
 */
using System;
using System.Collections.Generic;

namespace USBComn
{
    public class OdenCommand
    {
        public string Command;
        public object[] Parameter;
        public OdenCommand()
        {
            this.Command = "";
            this.Parameter = null;
        }
        /// <summary>
        /// The params array becomes the argument list for a later reflective call, so its count and
        /// types must match the target method.
        /// </summary>
        public OdenCommand(string newCommand, params object[] newParam)
        {
            this.Command = newCommand;
            this.Parameter = newParam;
        }
    }

    public class OdenCommandQue
    {
        private LinkedList<OdenCommand> commandQue;
        private object lockObject = new object();

        public OdenCommandQue()
        {
            commandQue = new LinkedList<OdenCommand>();
        }

        public void Add(OdenCommand newCommand)
        {
            lock (lockObject)
            {
                // もし再生位置だったら 別枠でいくらでもいれちゃう
                if (newCommand.Command == "cmdFB")
                {
                    this.commandQue.AddLast(newCommand);
                    return;
                }



                // 同じコマンドのぶんは、書き換える
                if (commandQue.Count > 0)
                {
                    // search counts the nodes passed before a match. It reaches Count only when no
                    // queued command has the same name. Example: with [A, B] queued, adding a new
                    // B breaks at search 1, so B is overwritten in place and nothing is appended.
                    int search = 0;
                    foreach (OdenCommand cmd in commandQue)
                    {
                        if (cmd.Command == newCommand.Command)
                        {
                            // Find compares with Equals, which OdenCommand does not override, so
                            // it locates this exact queued object.
                            LinkedListNode<OdenCommand> node = commandQue.Find(cmd);
                            node.Value = newCommand;
                            break;
                        }
                        search++;
                    }

                    // 同じコマンドが見つからなかった場合 
                    if (search == commandQue.Count)
                    {
                        commandQue.AddLast(newCommand);
                    }
                }
                else
                {
                    commandQue.AddLast(newCommand);
                }
            }
        }

        public int Count
        {
            get { return commandQue.Count; }
        }

        public OdenCommand GetFirst()
        {
            OdenCommand ret = null;

            lock (lockObject)
            {
                if(commandQue.Count == 0)
                {
                    return null;
                }
                // Removing inside the same lock means two callers can never receive the same
                // command.
                ret = commandQue.First.Value;

                commandQue.RemoveFirst();
            }
            return ret;
        }
    }


}
