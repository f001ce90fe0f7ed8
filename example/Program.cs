/*
 * Runs the connector as a console program. Configure builds an SmsProcessor from its DefaultValue
 * attributes and then from the Name=Value arguments, and validates it into the caller's error
 * list. Main prints those errors and exits with 1 if there are any. Otherwise it initialises the
 * Bootstrapper, lets Ctrl+C cancel the processor, and then executes and disposes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace BRARETIA.TeltonikaSMSAlarmConnector.Example
{
    // Does the connector host's part: sets up the processor, runs it until Ctrl+C, and disposes it.
    public static class Program
    {
        public static int Main(string[] args)
        {
            var errors = new List<ValidationResult>();
            var processor = Configure(args, errors);
            foreach (var error in errors)
            {
                Console.WriteLine(error.ErrorMessage);
            }
            if (errors.Count > 0)
            {
                return 1;
            }

            new Bootstrapper().Initialise();
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the key press keeps the process alive, so control can come back from
                // Execute and Dispose still runs.
                e.Cancel = true;
                processor.Cancel();
            };
            processor.Execute();
            processor.Dispose();
            return 0;
        }

        // Applies each setting's default, then the Name=Value arguments, and validates the processor.
        public static SmsProcessor Configure(string[] args, List<ValidationResult> errors)
        {
            var processor = new SmsProcessor();
            foreach (var property in typeof(SmsProcessor).GetProperties())
            {
                var defaultValue = property.GetCustomAttribute<DefaultValueAttribute>();
                if (defaultValue != null)
                {
                    property.SetValue(processor, defaultValue.Value);
                }
            }
            foreach (var arg in args)
            {
                // This splits on the first '=' only, so "Name=a=b" gives the property Name and the
                // value "a=b". Each value is set as a string, so the named property must take one.
                var setting = arg.Split(new[] { '=' }, 2);
                typeof(SmsProcessor).GetProperty(setting[0]).SetValue(processor, setting[1]);
            }
            // Errors are added to the caller's list, which is not cleared first. The processor's
            // own Validate runs only when every attribute check passes.
            Validator.TryValidateObject(processor, new ValidationContext(processor), errors, true);
            return processor;
        }
    }
}
