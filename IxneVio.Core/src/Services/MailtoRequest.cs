/*
 * Bundles To, Cc and Bcc address lists with a subject and an HTML body into a single record.
 */
using System.Collections.Generic;
using WelnoTix.MailClient.IxneVio.Model;

namespace WelnoTix.MailClient.IxneVio.Services;

public sealed record MailtoRequest(
    List<AddressInfo> To,
    List<AddressInfo> Cc,
    List<AddressInfo> Bcc,
    string Subject,
    string BodyHtml);
