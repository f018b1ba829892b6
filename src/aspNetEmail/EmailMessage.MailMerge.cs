/*
 * Shorthand mail-merge overloads for a DataSet or DataTable all call the three-argument DataTable
 * overload, passing -1 for any omitted batch size and pause.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml.Serialization;


namespace aspNetEmail
{
	public partial class EmailMessage : IDisposable 
	{		
		
		public bool SendMailMerge(DataSet dataSet)
		{
		    // Only the first table is merged; any further tables in the DataSet are ignored.
		    return SendMailMerge(dataSet.Tables[0], -1, -1);
		}
		public bool SendMailMerge(DataSet dataSet, int batchSize, int pause)
		{
		    return SendMailMerge(dataSet.Tables[0], batchSize, pause);
		}
		public bool SendMailMerge(DataTable dataTable)
		{
		    return SendMailMerge(dataTable, -1, -1);
		}
	}
}
