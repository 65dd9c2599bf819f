/*
 * Shows the progress of saving a parameter document. The constructor starts the save at once and
 * passes success and failure callbacks. The dependency-property defaults make the view show the
 * saving message with IsSaving true until a callback runs. Either callback replaces the message
 * with the outcome and sets IsSaving to false.
 */
using System.ComponentModel;
using System.Windows;

using Obtanix.DataAccess;

namespace Obtanix.ToolKit.SaveValues
{
   internal class SaveValuesStatusViewModel : DependencyObject
   {
      /// <summary>
      /// Its default is SavingMessage, so the "please wait" text shows before any callback arrives.
      /// </summary>
      public static readonly DependencyProperty DisplayMessageProperty =
          DependencyProperty.Register("DisplayMessage", typeof(string), typeof(SaveValuesStatusViewModel),
              new UIPropertyMetadata(SavingMessage));

      public static readonly DependencyProperty IsSavingProperty =
          DependencyProperty.Register("IsSaving", typeof(bool), typeof(SaveValuesStatusViewModel),
              new UIPropertyMetadata(true));

      public const string SuccessMessage = "The device has successfully saved it's values.";
      public const string FailureMessage = "The device is unable to save values: ";
      public const string SavingMessage = "The device is currently saving values, please wait... ";

      public SaveValuesStatusViewModel(IParameterDocument parameterDocument, ISynchronizeInvoke syncObject)
      {
         // Construction starts the save at once, and syncObject is handed to Save together with
         // the two callbacks.
         parameterDocument.Save(SaveFinished, SaveFailed, syncObject);
      }

      public string DisplayMessage
      {
         get { return (string)GetValue(DisplayMessageProperty); }
         // The setter is private, so only the save callbacks change the message.
         private set { SetValue(DisplayMessageProperty, value); }
      }

      public bool IsSaving
      {
         get { return (bool)GetValue(IsSavingProperty); }
         set { SetValue(IsSavingProperty, value); }
      }

      private void SaveFinished()
      {
         PromptForFinish(SuccessMessage);
      }

      private void SaveFailed(string failure)
      {
         // The failure text follows the prefix's trailing colon and space, giving "...unable to
         // save values: " plus the reason.
         PromptForFinish(FailureMessage + failure);
      }

      private void PromptForFinish(string finishedMessage)
      {
         DisplayMessage = finishedMessage;
         IsSaving = false;
      }
   }
}
