/*
 * Writes error reports to ErrorLog.txt and shows them in a modal window. RecordMessageToErrorFile
 * appends one entry. RecordExceptionToErrorFile and HandleException build the same text from an
 * exception and pass it there. HandleException then builds a dialog in code that displays that
 * text and waits for the user to close it.
 */
using System;

using System.IO;

using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// Summary description for ExceptionHandler.
/// </summary>
public class ExceptionHandler
{
	public static Form GameForm;	

	/// <summary>
	/// Appends a header (version line, local timestamp), the text and a separator line.
	/// File.AppendText resolves the bare name against the current working directory and creates the
	/// file if needed. Any exception inside is swallowed, so callers never see a logging failure.
	/// </summary>
	public static void RecordMessageToErrorFile(string __errorText)
	{
		try
		{
			StreamWriter errorLogFile = File.AppendText("ErrorLog.txt");

			errorLogFile.Write("Product Version:  Land of Legends " + Global.Version + Environment.NewLine + Environment.NewLine);
			errorLogFile.Write("Date/Time:  " + System.DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine);
			errorLogFile.Write(__errorText);
			errorLogFile.Write(Environment.NewLine + Environment.NewLine + "---------------------------------------------------------------------" + Environment.NewLine + Environment.NewLine);

			errorLogFile.Close();
		}
		catch
		{
			//oh well, can't log an error.
			//why do we bother with a try/catch here?  well what if the user had their ErrorLog.txt
			//set to read-only.  not a likely scenario, but.. 
		}
		return;
	}	
	/// <summary>
	/// Builds the message, TargetSite, Source and stack trace. The version appears twice in the
	/// entry because RecordMessageToErrorFile writes its own version line too.
	/// </summary>
	public static void RecordExceptionToErrorFile(Exception e)
	{
		string __messageText = "";
		
		
		__messageText = __messageText + "Product Version:  Land of Legends " + Global.Version + Environment.NewLine + Environment.NewLine;
		__messageText = __messageText + "Error Message:  " + e.Message  + Environment.NewLine + Environment.NewLine;
		__messageText = __messageText + "Method:  " + e.TargetSite + Environment.NewLine;
		__messageText = __messageText + "Component:  " + e.Source + Environment.NewLine + Environment.NewLine;
		__messageText = __messageText + "Stack Trace:  " + Environment.NewLine + e.StackTrace;

		RecordMessageToErrorFile(__messageText);

	}



	/// <summary>
	/// Logs the report first, so it is saved even if the dialog cannot be shown. It then shows the
	/// dialog modally and returns once it closes; it does not end the process itself.
	/// </summary>
	public static void HandleException(Exception e)
	{
		//so now we have the gist of the exception.  

		String	__messageText = "";


		__messageText = __messageText + "Product Version:  Land of Legends " + Global.Version + Environment.NewLine + Environment.NewLine;
		__messageText = __messageText + "Error Message:  " + e.Message  + Environment.NewLine + Environment.NewLine;
		__messageText = __messageText + "Method:  " + e.TargetSite + Environment.NewLine;
		__messageText = __messageText + "Component:  " + e.Source + Environment.NewLine + Environment.NewLine;
		__messageText = __messageText + "Stack Trace:  " + Environment.NewLine + e.StackTrace;

		RecordMessageToErrorFile(__messageText);


		//===========================================

		Form	__messageForm = new Form();

		// Layout stays suspended while the controls are configured and is resumed just before the
		// dialog opens.
		__messageForm.SuspendLayout();
		TextBox			__details = new TextBox();
		Label			__messageLabel = new Label();
		Label			__message2Label = new Label();
		Button			__exitButton = new Button();

		// label1
		// 
		__messageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
		__messageLabel.Location = new System.Drawing.Point(8, 8);
		__messageLabel.Name = "label1";
		__messageLabel.Size = new System.Drawing.Size(392, 23);
		__messageLabel.TabIndex = 0;
		__messageLabel.Text = "An Error was Encountered!";
		// 
		// label2
		// 
		__message2Label.Location = new System.Drawing.Point(8, 32);
		__message2Label.Name = "label2";
		__message2Label.Size = new System.Drawing.Size(576, 40);
		__message2Label.TabIndex = 2;
		__message2Label.Text = "An error was encountered in Land of Legends.  To help us debug this problem, please send the ErrorLog.txt file from your LOL install folder, along with a description of what you were doing when the problem occured, to bugs@game-studio.example.  Thank you!";
		// 
		// button1
		// 
		__exitButton.Location = new System.Drawing.Point(8, 334);
		__exitButton.Name = "button1";
		__exitButton.Size = new System.Drawing.Size(576, 56);
		__exitButton.TabIndex = 3;
		__exitButton.Text = "Exit";
		// 
		// textboxErrorDetails
		// 
		__details.Location = new System.Drawing.Point(8, 80);
		__details.Multiline = true;
		__details.Name = "textboxErrorDetails";
		__details.Size = new System.Drawing.Size(576, 246);
		__details.TabIndex = 1;
		__details.Text = __messageText;
		__details.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		
		// Leaves the caret at the start with nothing selected, so the report is not shown
		// highlighted.
		__details.Select(0, 0);

		// ExceptionForm
		// 
		__messageForm.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		__messageForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
		__messageForm.Name = "ExceptionForm";
		__messageForm.StartPosition = FormStartPosition.CenterScreen;
		__messageForm.ClientSize = new System.Drawing.Size(600, 400);
		__messageForm.MaximizeBox = false;
		__messageForm.MinimizeBox = false;
		__messageForm.Controls.AddRange(new System.Windows.Forms.Control[] {__details,
																																								__exitButton,
																																								__messageLabel,
																																								__message2Label});
		// Enter and Escape both press Exit. Setting CancelButton also gives the button
		// DialogResult.Cancel, so clicking it closes the dialog without a click handler.
		__messageForm.AcceptButton = __exitButton;
		__messageForm.CancelButton = __exitButton;

		__exitButton.Focus();
		
		
		
		__messageForm.ResumeLayout();
		// ShowDialog blocks until the form closes.
		__messageForm.ShowDialog();
	}
}
