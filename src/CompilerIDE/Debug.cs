/*
 * Runs a compiled program as a hidden child process with redirected standard input and output, and
 * stops it on request. The constructor stores the program path. Run fills in the start info,
 * starts the process, sets started and begins reading output. Kill checks started before touching
 * the process.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CompilerIDE
{
public class Debug {
	public Process programProcess;
	internal string programFileName;
	internal StreamWriter inputStream;
	internal StreamReader outputStream;
	internal bool started;
	
	public void InitProcess() {
		programProcess = new Process();
		if (string.IsNullOrEmpty(programFileName)) programFileName = "";
	}
	
	public Debug(string ProgramFileName) {
		InitProcess();
		programFileName = ProgramFileName;
	}
	
			internal void OnReceiveOutputMessage(object sender, DataReceivedEventArgs args) {
			}
	
			public bool Run() {
				bool Result = false;
				programProcess.StartInfo.FileName = programFileName;
				programProcess.StartInfo.UseShellExecute = false;
				programProcess.StartInfo.CreateNoWindow = true;
				programProcess.StartInfo.RedirectStandardOutput = true;
				programProcess.StartInfo.RedirectStandardInput = true;
				programProcess.StartInfo.StandardOutputEncoding = System.Console.OutputEncoding;
				programProcess.OutputDataReceived += new DataReceivedEventHandler(this.OnReceiveOutputMessage);
				// If the file does not exist, nothing is started, started stays false and Run
				// returns false.
				if (PABCSystem.PABCSystem.FileExists(programFileName)) {
					Result = programProcess.Start();
					started = Result;
					// Starts asynchronous line reads of the redirected output; each line raises
					// OutputDataReceived and goes to OnReceiveOutputMessage.
					programProcess.BeginOutputReadLine();
				}
				return Result;
			}
	
			public bool Kill() {
				bool Result = false;
				// started is tested first because HasExited throws on a Process that was never
				// started.
				if (started && !programProcess.HasExited) // незапущенный процесс убивать нечего
					programProcess.Kill();
				// Returns true whether or not a running process was found.
				Result = true;
				return Result;
			}
}

}
