/*
 * Runs a loopback TCP server on port 4407 that turns tagged request items into arguments for a
 * DSClientInterface, runs the requested command and writes back tagged results. The constructor
 * starts Service on its own thread, and Service handles one client at a time. Each request is a
 * command number followed by items, each a two-byte tag and its value. Incomplete items are
 * carried over to the next read, and the reply is built in the same buffer once the endCommand tag
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Management;
using System.Data;

using System.Runtime.Remoting;

using System.Timers;




namespace Seldara.LVDR.SocketInterface
{
	public class Listener
	{
		DSClientInterface clientInterface;
		/// <summary>
		/// Static, so every instance shares it, and creating another Listener replaces the one
		/// StopService stops.
		/// </summary>
		static TcpListener listener;
		System.ServiceProcess.ServiceBase parent;
		/// <summary>
		/// Persists across reads so a request split over several reads keeps its command number. It
		/// is set back to 0 when a request completes or when the connection ends.
		/// </summary>
		short command;
		#region data exchange functions
		//The transmission is done in little engian format, swaping will be required if the comunication takes plae within bigindian architecture
		//(relatively rare case)
		byte[] SwapBytes(byte[] val, int length)
		{
			byte[] res = new byte[length];
			for(int i=0; i<length; i++)
				res[i] = val[length-i-1];
			return res;
		}
		
		/// <summary>
		/// Example: 0x1234 becomes 0x3412; the masks drop sign bits that the shift of a negative
		/// value brings in.
		/// </summary>
		short SwapShort(short val)
		{
			return (short)(((val&0xff)<<8) | ((val>>8)&0xff));
		}
		
		int SwapInt(int val)
		{
			// Swaps the bytes of each 16-bit half and exchanges the halves, so 0x11223344 becomes
			// 0x44332211.
			return ((SwapShort((short)val)&0xffff)<<16) | (SwapShort((short)(val>>16))&0xffff);
		}
		
		long SwapLong(long val)
		{
			return (((long)SwapInt((int)val)&0xffffffff)<<32) | ((long)SwapInt((int)(val>>32))&0xffffffff);
		}
		
		/// <summary>
		/// The Get and Set helpers read and write little-endian values, reversing bytes only on a
		/// big-endian host.
		/// </summary>
		short GetShort(byte[] message, int i)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.ToInt16(message, i);
			return SwapShort(BitConverter.ToInt16(message, i));
		}
		
		byte[] SetShort(short val)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(val);
			return SwapBytes(BitConverter.GetBytes(val), 2);
		}
		
		int GetInt(byte[] message, int i)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.ToInt32(message, i);
			return SwapInt(BitConverter.ToInt32(message, i));
		}
		
		byte[] SetInt(int val)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(val);
			return SwapBytes(BitConverter.GetBytes(val), 4);
		}
		
		long GetLong(byte[] message, int i)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.ToInt64(message, i);
			return SwapLong(BitConverter.ToInt64(message, i));
		}
		
		byte[] SetLong(long val)
		{
			if(BitConverter.IsLittleEndian)
				return BitConverter.GetBytes(val);
			return SwapBytes(BitConverter.GetBytes(val), 8);
		}
		#endregion data exchange functions
		
		public Listener(DSClientInterface dscInterface, System.ServiceProcess.ServiceBase parent)
		{
			clientInterface = dscInterface;
			this.parent=parent;
			// Only loopback is bound, so clients must be on the same machine.
			listener = new TcpListener ( IPAddress.Loopback, 4407 );
			Thread thread = new Thread( new ThreadStart(Service));
			thread.Start();
		}
		
		/// <summary>
		/// Grows to at least double the size, so a reply built item by item reallocates only a few
		/// times; the ref parameter replaces the caller's buffer.
		/// </summary>
		private static void EnsureRoom(ref byte[] buf, int needed)
		{
			if (needed > buf.Length)
				Array.Resize(ref buf, Math.Max(needed, buf.Length * 2));
		}
		
		/// <summary>
		/// Returns the byte length of the item at i, tag included, or -1 when the bytes read so far
		/// don't hold all of it. Tags 1, 2 and 4 carry 4, 1 and 8 value bytes. Tag 3 runs to its
		/// zero byte, so a tag 3 at i=4 with its zero at 8 gives 5. Any other tag is two bytes
		/// alone.
		/// </summary>
		private int ItemLength(byte[] buf, int i, int bytes)
		{
			if (i + 2 > bytes)
				return -1;
			int len = 2;
			switch (GetShort(buf, i))
			{
				case 1: len = 6; break;
				case 2: len = 3; break;
				case 4: len = 10; break;
				case 3:
					int end = Array.IndexOf(buf, (byte)0, i + 2, bytes - i - 2);
					if (end < 0)
						return -1;
					len = end - i + 1;
					break;
			}
			return i + len > bytes ? -1 : len;
		}
		
		public void StopService()
		{
			// Stopping the listener first makes the blocked AcceptTcpClient throw, which ends
			// Service.
			listener.Stop();
			this.parent.Stop();
		}
		
		public void Service()
		{
			try
			{
				listener.Start();
			}
			catch
			{
				// If the port can't be opened, the hosting service is stopped.
				this.parent.Stop();
				return;
			}
			while(true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch
				{
					// The listener was stopped.
					return;
				}
				
				NetworkStream stream = client.GetStream();
				// carry counts the bytes of an unfinished item already moved to the front of the
				// buffer.
				Byte[] buffer = new Byte[1024];
				int carry = 0;
				while(true)
				{
					
					Int32 bytes = 0;
					int i = 0;
					try
					{
						// Reads after the carried bytes, so an item split across reads is parsed
						// whole.
						bytes = stream.Read(buffer, carry, buffer.Length - carry);
					}
					catch
					{
						command = 0;
						break;
					}
					if(bytes==0)
					{
						command = 0;
						break;
					}
					bytes += carry;
					carry = 0;
					if (command==0)
					{
						// Fewer than two bytes can't hold the command number, so they stay at the
						// front for the next read to extend.
						if (bytes < 2)
						{
							carry = bytes;
							continue;
						}
						command = GetShort(buffer, i);
						i+=2;
					}
					int cmd=-1;
					while(i<bytes)
					{
						// An incomplete item is moved to the buffer's start to wait for the next
						// read.
						if (ItemLength(buffer, i, bytes) < 0)
						{
							carry = bytes - i;
							Array.Copy(buffer, i, buffer, 0, carry);
							break;
						}
						cmd = GetShort(buffer, i);
						i+=2;
						switch(cmd)
						{
							case 2:
							{
								clientInterface.AddArgument(BitConverter.ToBoolean(buffer, i));
								i+=1;
								break;
							}
							case 1:
							{
								clientInterface.AddArgument(GetInt(buffer, i));
								i+=4;
								break;
							}
							case 3:
							{
								char[] chars = new char[buffer.Length];
								int j=0;
								while (buffer[i]!=0 && i<(buffer.Length-1))
								{
									chars[j] = Convert.ToChar(buffer[i]);
									i+=1;
									j++;
								}
								String str = new String(chars);
								clientInterface.AddArgument(str.Substring(0, j ));
								i+=1;
								break;
							}
							case 4:
							{
								clientInterface.AddArgument(GetLong(buffer, i));
								i+=8;
								break;
							}
						}
					}
					// The command runs only when the last item parsed in this pass carries the
					// endCommand tag; otherwise command is kept for the next read.
					if (cmd==DSClientInterface.endCommand)
					{
						// Out-of-range numbers, including 0 and negatives, get an error reply and
						// are not run.
						if( command>clientInterface.getMaxOper() || command<1)
						{
							clientInterface.FunctionResult = false;
							clientInterface.ErrorMessage = "Unknown command";
						}
						else
						{
							try
							{
								//call the remote object a prim method
								clientInterface.ProcessCommand(command);
							}
							catch (Exception exc)
							{
								// Capture any unhandled exception
								
								clientInterface.ErrorMessage = "Unhandled exception: " + exc.ToString();
							
								// Add the line number if available
								if (clientInterface.debugLineNumber > 0)
									clientInterface.ErrorMessage = Convert.ToString(clientInterface.debugLineNumber) + ": " + clientInterface.ErrorMessage;
								
								System.Diagnostics.EventLog.WriteEntry("Local DS-VDR Tool", clientInterface.ErrorMessage);
								
								clientInterface.FunctionResult = false;
							}
							finally
							{
								// Reset whether or not the command threw, so a later error shows
								// no stale line number.
								clientInterface.debugLineNumber = 0;
							}
						}
						
						Array.Clear(buffer, 0, buffer.Length );//erase previousely read data, just in case
						clientInterface.ClearArguments();
						// Resetting command marks the next bytes read as the start of a new
						// request.
						command = 0;
						i=0;
						
						if(clientInterface.FunctionResult)
						{
							SetShort( DSClientInterface.returnSuccess).CopyTo(buffer, i);
							i+=2;
							try
							{
								// Each result loop drains one getter and exits only when it
								// throws, so results go out grouped as bools, ints, strings, then
								// longs.
								while(true)
								{
									bool pp = clientInterface.getBoolRez();
									EnsureRoom(ref buffer, i + 3);
									SetShort(2).CopyTo(buffer, i);//BoolId
									i+=2;
									BitConverter.GetBytes(pp).CopyTo(buffer, i);
									i+=1;
								}
							}
							catch{}
							try
							{
								while(true)
								{
									int pp = clientInterface.getIntRez();
									EnsureRoom(ref buffer, i + 6);
									SetShort(1).CopyTo(buffer, i);//IntId
									i+=2;
									SetInt(pp).CopyTo(buffer, i);
									i += 4;
								}
							}
							catch{}
							try
							{
								
								while(true)
								{
									
									String rez = clientInterface.getStringRez();
									char[] chars = rez.ToCharArray(0, Math.Min(rez.Length,448));//Reduce the length to 448
									// Room for the two-byte tag, one byte per char and the zero
									// terminator.
									EnsureRoom(ref buffer, i + chars.Length + 3);
									SetShort(3).CopyTo(buffer, i);//StringId
									i+=2;
									for(int ii=0; ii<chars.Length; ii++)
									{
										BitConverter.GetBytes(chars[ii]).CopyTo(buffer, i);
										i += 1;
									}
									buffer[i] = 0; //terminating character;
									i++;
								}
							}
							catch{}
							try
							{
								while(true)
								{
									long pp = clientInterface.getLongRez();
									EnsureRoom(ref buffer, i + 10);
									SetShort(4).CopyTo(buffer, i);//LongId
									i+=2;
									SetLong(pp).CopyTo(buffer, i);
									i+=8;
								}
							}
							catch{}
							EnsureRoom(ref buffer, i + 2);
							SetShort(DSClientInterface.endCommand).CopyTo(buffer, i);
							i+=2;
						}
						else
						{
							SetShort( DSClientInterface.returnError).CopyTo(buffer, i);
							i+=2;
							char[] chars = clientInterface.ErrorMessage.ToCharArray();
							SetShort(3).CopyTo(buffer, i);
							i+=2;
							for(int ii=0; ii<chars.Length; ii++)
							{
								// Stops past 1000 bytes, so the terminator and end tag still fit
								// in the buffer, which is at least 1024 bytes long.
								if(i>1000)
									break;
								BitConverter.GetBytes(chars[ii]).CopyTo(buffer, i);
								i+=1;
							}
							buffer[i] = 0; //terminating character;
							i++;
							SetShort(DSClientInterface.endCommand).CopyTo(buffer, i);
							i+=2;
						}
						try
						{
							stream.Write(buffer, 0, i);
						}
						catch
						{
							// A failed write drops the client and clears command, so the next
							// connection starts a fresh request.
							command = 0;
							break;
						}
					}
				}
				
				// The next client is accepted only after this one disconnects.
				client.Close();
			}
		}
	}
}
