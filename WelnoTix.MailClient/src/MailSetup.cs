/*
 * Defines the two MongoDB document types for mail setup. A template holds a priority, To/Cc/Bcc
 * contact lists, a subject, a body and a layout as raw bytes. A layout pairs a name with layout
 * text.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System.Collections.Generic;

namespace WelnoTix.MailClient;

public class MailTemplate
{
    [BsonId]
    public ObjectId Id { get; set; } = ObjectId.GenerateNewId();
    public byte[] Layout { get; set; } = null!;
    public string Name { get; set; } = "";
    public EmailPriority Priority { get; set; } = EmailPriority.Normal;
    public List<EmailContact> To { get; set; } = [];
    public List<EmailContact> Bcc { get; set; } = [];
    public List<EmailContact> Cc { get; set; } = [];
    public string Subject { get; set; } = "";
    public string Body { get; set; } = "";
}

public class MailLayout
{
    [BsonId]
    public ObjectId Id { get; set; } = ObjectId.GenerateNewId();
    public string Name { get; set; } = "";
    public string Layout { get; set; } = "";
}
