#!/usr/bin/python3
# Stand-in for an Exchange server's EWS endpoint (Exchange Web Services, SOAP 1.1 over HTTP POST), for the tests
# of IxneVio's EWS accounts (IxneVio.Core/src/Sync/Ews). A small working replacement written from
# the client's requests: only the operations EwsClient sends, over in-memory mailboxes (one per user). Basic
# authentication; sync states move on with a change log; mail it is asked to send goes on to an SMTP server
# (AUTH with the mailbox user's own name and password). Standard library only, run with /usr/bin/python3:
#   ews.py --port 22081 --smtp 127.0.0.1:22587 --user alice@ixnevio.test:pw1 --user bob@ixnevio.test:pw2
import argparse, base64, copy, email, email.policy, email.utils, smtplib, threading, uuid
import xml.etree.ElementTree as ET
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
T = "http://schemas.microsoft.com/exchange/services/2006/types"
M = "http://schemas.microsoft.com/exchange/services/2006/messages"
for prefix, ns in (("soap", SOAP), ("t", T), ("m", M)):
    ET.register_namespace(prefix, ns)


def t(name): return "{%s}%s" % (T, name)
def m(name): return "{%s}%s" % (M, name)
def local(el): return el.tag.rsplit("}", 1)[-1]


def sub(parent, tag, text=None, **attrs):
    el = ET.SubElement(parent, tag, {k: str(v) for k, v in attrs.items()})
    if text is not None:
        el.text = str(text)
    return el


def iso(dt): return dt.astimezone(timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ")


def parse_date(text):
    text = (text or "").strip()
    if len(text) == 10:
        text += "T00:00:00Z"
    dt = datetime.fromisoformat(text.replace("Z", "+00:00"))
    return dt if dt.tzinfo else dt.replace(tzinfo=timezone.utc)


class EwsError(Exception):
    def __init__(self, code, text=""):
        super().__init__(text or code)
        self.code, self.text = code, text or code


FOLDER_ELEMENT = {"IPF.Appointment": "CalendarFolder", "IPF.Contact": "ContactsFolder", "IPF.Task": "TasksFolder"}
ITEM_CLASS = {"Message": "IPM.Note", "CalendarItem": "IPM.Appointment", "Contact": "IPM.Contact", "Task": "IPM.Task"}
DEFAULT_FOLDERS = [("inbox", "Inbox", "IPF.Note"), ("drafts", "Drafts", "IPF.Note"), ("sentitems", "Sent Items", "IPF.Note"),
                   ("deleteditems", "Deleted Items", "IPF.Note"), ("junkemail", "Junk Email", "IPF.Note"),
                   ("outbox", "Outbox", "IPF.Note"), ("calendar", "Calendar", "IPF.Appointment"),
                   ("contacts", "Contacts", "IPF.Contact"), ("tasks", "Tasks", "IPF.Task")]
# IndexedFieldURI -> the container element that holds its Entry elements
INDEXED = {"contacts:EmailAddress": "EmailAddresses", "contacts:PhoneNumber": "PhoneNumbers",
           "contacts:PhysicalAddress": "PhysicalAddresses"}


def mailbox_el(parent, tag, name, address):
    box = sub(sub(parent, tag), t("Mailbox")) if tag else sub(parent, t("Mailbox"))
    sub(box, t("Name"), name or address)
    sub(box, t("EmailAddress"), address)
    sub(box, t("RoutingType"), "SMTP")
    return box


class Mailbox:
    """Folders, items and the change log of one user."""

    def __init__(self, address):
        self.address = address
        self.seq = 0
        self.folders = {}      # id -> dict(id, parent, name, cls)
        self.distinguished = {}
        self.items = {}        # id -> dict(id, folder, type, props{name: Element}, ext{tag: (type, value)}, mime, ck)
        self.folder_log = []   # (seq, kind, folder id)
        self.item_log = []     # (seq, folder id, item id, kind)
        root = self.add_folder(None, "Top of Information Store", "IPF.Note", log=False)
        self.distinguished["msgfolderroot"] = root
        for name, display, cls in DEFAULT_FOLDERS:
            self.distinguished[name] = self.add_folder(root, display, cls)

    def next(self):
        self.seq += 1
        return self.seq

    def add_folder(self, parent, name, cls, log=True):
        fid = uuid.uuid4().hex
        self.folders[fid] = {"id": fid, "parent": parent, "name": name, "cls": cls}
        if log:
            self.folder_log.append((self.next(), "create", fid))
        return fid

    def folder(self, ref):
        """A FolderId or DistinguishedFolderId element to a folder id."""
        fid = self.distinguished.get(ref.get("Id")) if local(ref) == "DistinguishedFolderId" else ref.get("Id")
        if fid not in self.folders:
            raise EwsError("ErrorFolderNotFound", "The specified folder could not be found in the store.")
        return fid

    def log_item(self, item, kind):
        item["ck"] = self.next()
        self.item_log.append((item["ck"], item["folder"], item["id"], kind))

    def add_item(self, folder, kind, props, ext=None, mime=None):
        item = {"id": uuid.uuid4().hex, "folder": folder, "type": kind, "props": props, "ext": ext or {}, "mime": mime}
        self.items[item["id"]] = item
        self.log_item(item, "create")
        return item

    def remove_item(self, item):
        del self.items[item["id"]]
        self.item_log.append((self.next(), item["folder"], item["id"], "delete"))

    def subfolders(self, fid):
        for child in [f for f in self.folders.values() if f["parent"] == fid]:
            yield from self.subfolders(child["id"])
            yield child["id"]

    def remove_folder(self, fid):
        for item in [i for i in self.items.values() if i["folder"] == fid]:
            self.remove_item(item)
        del self.folders[fid]
        self.folder_log.append((self.next(), "delete", fid))

    def item(self, ref):
        item = self.items.get(ref.get("Id", "").split("_occ_")[0])
        if item is None:
            raise EwsError("ErrorItemNotFound", "The specified object was not found in the store.")
        return item


def sync_state(seq): return base64.b64encode(("ixnevio-ews:%d" % seq).encode()).decode()


def read_state(el):
    if el is None or not (el.text or "").strip():
        return 0
    try:
        kind, _, seq = base64.b64decode(el.text.strip()).decode().partition(":")
        if kind == "ixnevio-ews":
            return int(seq)
    except ValueError:
        pass
    raise EwsError("ErrorInvalidSyncStateData", "Synchronization state data is corrupt or otherwise invalid.")


# ---------------------------------------------------------------- items as XML

def message_props(raw, received):
    """The message properties a server reads from a MIME message."""
    msg = email.message_from_bytes(raw, policy=email.policy.default)
    props = {}

    def put(name, value):
        if value:
            props[name] = ET.Element(t(name))
            props[name].text = value

    put("Subject", str(msg.get("Subject", "")))
    senders = email.utils.getaddresses([str(v) for v in msg.get_all("From", [])])
    if senders:
        props["From"] = ET.Element(t("From"))
        mailbox_el(props["From"], None, *senders[0])
    for header, name in (("To", "ToRecipients"), ("Cc", "CcRecipients")):
        addresses = email.utils.getaddresses([str(v) for v in msg.get_all(header, [])])
        if addresses:
            props[name] = ET.Element(t(name))
            for n, a in addresses:
                mailbox_el(props[name], None, n, a)
    sent = getattr(msg["Date"], "datetime", None) or received
    put("DateTimeSent", iso(sent if sent.tzinfo else sent.replace(tzinfo=timezone.utc)))
    put("DateTimeReceived", iso(received))
    put("Size", str(len(raw)))
    put("HasAttachments", "true" if any(True for _ in msg.iter_attachments()) else "false")
    priority = str(msg.get("Importance", "")).lower() or {"1": "high", "2": "high", "4": "low", "5": "low"}.get(
        str(msg.get("X-Priority", "3")).strip()[:1], "normal")
    put("Importance", {"high": "High", "low": "Low"}.get(priority, "Normal"))
    put("InternetMessageId", str(msg.get("Message-ID", "")).strip())
    put("InReplyTo", str(msg.get("In-Reply-To", "")).strip())
    return props


def set_prop(props, name, value):
    props[name] = ET.Element(t(name))
    props[name].text = value


def item_element(box, item, shape):
    """The item as the shape asks for it: IdOnly with additional properties, or all properties."""
    el = ET.Element(t(item["type"]))
    props = dict(item["props"])
    if "ItemClass" not in props:
        set_prop(props, "ItemClass", ITEM_CLASS[item["type"]])
    if item["type"] == "CalendarItem":
        set_prop(props, "CalendarItemType", "RecurringMaster" if "Recurrence" in props else "Single")
        set_prop(props, "MyResponseType", "Organizer")
        if "Organizer" not in props:
            props["Organizer"] = ET.Element(t("Organizer"))
            mailbox_el(props["Organizer"], None, "", box.address)
    base = shape.findtext(t("BaseShape")) if shape is not None else "AllProperties"
    if shape is not None and shape.findtext(t("IncludeMimeContent")) == "true" and item["mime"] is not None:
        sub(el, t("MimeContent"), base64.b64encode(item["mime"]).decode(), CharacterSet="UTF-8")
    sub(el, t("ItemId"), Id=item["id"], ChangeKey=str(item["ck"]))
    wanted, tags = [], []
    if base != "IdOnly":
        sub(el, t("ParentFolderId"), Id=item["folder"])
        wanted = list(props)
    for uri in (shape.find(t("AdditionalProperties")) if shape is not None else None) or []:
        if local(uri) == "FieldURI":
            name = uri.get("FieldURI").split(":")[-1]
            if name not in wanted:
                wanted.append(name)
        elif local(uri) == "ExtendedFieldURI":
            tags.append(int(uri.get("PropertyTag"), 0))
    for name in wanted:
        if name in props:
            el.append(copy.deepcopy(props[name]))
    for tag in tags:
        if tag in item["ext"]:
            prop = sub(el, t("ExtendedProperty"))
            sub(prop, t("ExtendedFieldURI"), PropertyTag="0x%04x" % tag, PropertyType=item["ext"][tag][0])
            sub(prop, t("Value"), item["ext"][tag][1])
    return el


def apply_field(item, uri, value):
    """One SetItemField (value given) or DeleteItemField (value None)."""
    props, kind = item["props"], local(uri)
    if kind == "ExtendedFieldURI":
        tag = int(uri.get("PropertyTag"), 0)
        if value is None:
            item["ext"].pop(tag, None)
        else:
            item["ext"][tag] = (uri.get("PropertyType"), value.findtext(t("Value")) or "")
    elif kind == "IndexedFieldURI":
        field = uri.get("FieldURI")
        base, _, part = field.partition(":")[2].partition(":")
        container = INDEXED["contacts:" + base]
        key = uri.get("FieldIndex")
        have = props.get(container)
        entry = next((e for e in have if e.get("Key") == key), None) if have is not None else None
        if value is None:
            if entry is not None:
                for old in entry.findall(t(part)) if part else [entry]:
                    (entry if part else have).remove(old)
                if part and len(entry) == 0:
                    have.remove(entry)
                if len(have) == 0:
                    del props[container]
            return
        if have is None:
            have = props[container] = ET.Element(t(container))
        new = value.find(t("Entry"))
        if entry is not None and len(new):
            for child in new:
                for old in entry.findall(child.tag):
                    entry.remove(old)
                entry.append(copy.deepcopy(child))
        else:
            if entry is not None:
                have.remove(entry)
            have.append(copy.deepcopy(new))
    else:
        name = uri.get("FieldURI").split(":")[-1]
        if value is None:
            props.pop(name, None)
        else:
            props[name] = copy.deepcopy(value)
            if name == "Status" and value.text == "Completed" and "CompleteDate" not in props:
                set_prop(props, "CompleteDate", iso(datetime.now(timezone.utc)))


# ---------------------------------------------------------------- calendar view

WEEKDAYS = ["Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday"]
MONTHS = ["January", "February", "March", "April", "May", "June", "July", "August", "September", "October",
          "November", "December"]


def occurrences(item, until):
    """Starts and ends of a recurring master's occurrences up to `until`, in UTC (days counted in UTC)."""
    props = item["props"]
    start, end = parse_date(props["Start"].text), parse_date(props["End"].text)
    rec = props["Recurrence"]
    pattern = rec[0]
    interval = int(pattern.findtext(t("Interval")) or 1)
    rng = rec[1]
    count = int(rng.findtext(t("NumberOfOccurrences")) or 0) if local(rng) == "NumberedRecurrence" else 0
    last = parse_date(rng.findtext(t("EndDate"))).date() if local(rng) == "EndDateRecurrence" else None
    deleted = {parse_date(d.findtext(t("Start"))) for d in props.get("DeletedOccurrences", [])}
    kind, day, n = local(pattern), start.date(), 0
    days = set()
    if kind == "WeeklyRecurrence":
        for name in (pattern.findtext(t("DaysOfWeek")) or "").split():
            days |= {0, 1, 2, 3, 4} if name == "Weekday" else {5, 6} if name == "WeekendDay" else \
                {WEEKDAYS.index(name)} if name in WEEKDAYS else set()
    while (not count or n < count) and (last is None or day <= last):
        if kind == "DailyRecurrence":
            hit = (day - start.date()).days % interval == 0
        elif kind == "WeeklyRecurrence":
            weeks = ((day - timedelta(days=day.weekday())) - (start.date() - timedelta(days=start.weekday()))).days // 7
            hit = day.weekday() in days and weeks % interval == 0
        elif kind == "AbsoluteMonthlyRecurrence":
            months = (day.year - start.year) * 12 + day.month - start.month
            hit = day.day == int(pattern.findtext(t("DayOfMonth"))) and months % interval == 0
        elif kind == "AbsoluteYearlyRecurrence":
            hit = day.day == int(pattern.findtext(t("DayOfMonth"))) and MONTHS[day.month - 1] == pattern.findtext(t("Month"))
        else:
            return
        at = datetime.combine(day, start.timetz())
        if at > until:
            return
        if hit:
            n += 1
            if at not in deleted:
                yield at, at + (end - start)
        day += timedelta(days=1)


# ---------------------------------------------------------------- operations

class Request:
    def __init__(self, box, op, smtp):
        self.box, self.op, self.smtp = box, op, smtp
        self.response = ET.Element(m(local(op) + "Response"))
        self.messages = sub(self.response, m("ResponseMessages"))

    def message(self, error=None):
        msg = sub(self.messages, m(local(self.op) + "ResponseMessage"), ResponseClass="Error" if error else "Success")
        if error:
            sub(msg, m("MessageText"), error.text)
        sub(msg, m("ResponseCode"), error.code if error else "NoError")
        return msg

    def each(self, elements, work):
        """One response message per element; an EwsError fails only that element."""
        for el in elements:
            try:
                work(el)
            except EwsError as e:
                self.message(e)

    def folder_element(self, parent, fid, full):
        f = self.box.folders[fid]
        el = sub(parent, t(FOLDER_ELEMENT.get(f["cls"], "Folder")))
        sub(el, t("FolderId"), Id=fid)
        if full:
            if f["parent"]:
                sub(el, t("ParentFolderId"), Id=f["parent"])
            sub(el, t("FolderClass"), f["cls"])
            sub(el, t("DisplayName"), f["name"])
            sub(el, t("TotalCount"), sum(1 for i in self.box.items.values() if i["folder"] == fid))
            sub(el, t("ChildFolderCount"), sum(1 for x in self.box.folders.values() if x["parent"] == fid))
        return el

    def SyncFolderHierarchy(self):
        since = read_state(self.op.find(m("SyncState")))
        kinds = {}
        for seq, kind, fid in self.box.folder_log:
            if seq > since:
                kinds.setdefault(fid, []).append(kind)
        msg = self.message()
        sub(msg, m("SyncState"), sync_state(self.box.seq))
        sub(msg, m("IncludesLastFolderInRange"), "true")
        changes = sub(msg, m("Changes"))
        for fid, ks in kinds.items():
            if ks[-1] == "delete":
                if "create" not in ks:
                    sub(sub(changes, t("Delete")), t("FolderId"), Id=fid)
            else:
                self.folder_element(sub(changes, t("Create" if "create" in ks else "Update")), fid, True)

    def GetFolder(self):
        full = self.op.find(m("FolderShape")).findtext(t("BaseShape")) != "IdOnly"

        def get(ref):
            fid = self.box.folder(ref)
            self.folder_element(sub(self.message(), m("Folders")), fid, full)

        self.each(self.op.find(m("FolderIds")), get)

    def SyncFolderItems(self):
        try:
            fid = self.box.folder(self.op.find(m("SyncFolderId"))[0])
        except EwsError:
            raise EwsError("ErrorSyncFolderNotFound", "The sync folder could not be found.")
        since = read_state(self.op.find(m("SyncState")))
        limit = int(self.op.findtext(m("MaxChangesReturned")) or 512)
        kinds, last = {}, {}
        for seq, folder, iid, kind in self.box.item_log:
            if seq > since and folder == fid:
                kinds.setdefault(iid, []).append(kind)
                last[iid] = seq
        order = sorted(kinds, key=last.get)
        changed = [iid for iid in order if not (kinds[iid][-1] == "delete" and "create" in kinds[iid])]
        page = changed[:limit]
        more = len(changed) > limit
        msg = self.message()
        sub(msg, m("SyncState"), sync_state(last[page[-1]] if more else self.box.seq))
        sub(msg, m("IncludesLastItemInRange"), "false" if more else "true")
        changes = sub(msg, m("Changes"))
        shape = self.op.find(m("ItemShape"))
        for iid in page:
            ks = kinds[iid]
            if ks[-1] == "delete":
                sub(sub(changes, t("Delete")), t("ItemId"), Id=iid)
            elif set(ks) == {"read"}:
                change = sub(changes, t("ReadFlagChange"))
                sub(change, t("ItemId"), Id=iid, ChangeKey=str(self.box.items[iid]["ck"]))
                sub(change, t("IsRead"), self.box.items[iid]["props"]["IsRead"].text)
            else:
                sub(changes, t("Create" if "create" in ks else "Update")).append(
                    item_element(self.box, self.box.items[iid], shape))

    def GetItem(self):
        shape = self.op.find(m("ItemShape"))
        def get(ref):
            el = item_element(self.box, self.box.item(ref), shape)
            sub(self.message(), m("Items")).append(el)

        self.each(self.op.find(m("ItemIds")), get)

    def FindItem(self):
        view = self.op.find(m("CalendarView"))
        if view is None:
            raise EwsError("ErrorInvalidRequest", "Only a CalendarView is supported.")
        start, end = parse_date(view.get("StartDate")), parse_date(view.get("EndDate"))
        shape = self.op.find(m("ItemShape"))

        def find(ref):
            fid = self.box.folder(ref)
            found = []
            for item in [i for i in self.box.items.values() if i["folder"] == fid and i["type"] == "CalendarItem"]:
                if "Recurrence" not in item["props"]:
                    s, e = parse_date(item["props"]["Start"].text), parse_date(item["props"]["End"].text)
                    if s < end and e > start:
                        found.append((s, item_element(self.box, item, shape)))
                    continue
                for s, e in occurrences(item, end):
                    if e > start:
                        el = item_element(self.box, item, shape)
                        el.find(t("ItemId")).set("Id", "%s_occ_%s" % (item["id"], s.strftime("%Y%m%d%H%M%S")))
                        for name, value in (("Start", iso(s)), ("End", iso(e)), ("CalendarItemType", "Occurrence")):
                            if el.find(t(name)) is not None:
                                el.find(t(name)).text = value
                        found.append((s, el))
            root = sub(self.message(), m("RootFolder"), TotalItemsInView=len(found), IncludesLastItemInRange="true")
            items = sub(root, t("Items"))
            for _, el in sorted(found, key=lambda x: x[0]):
                items.append(el)

        self.each(self.op.find(m("ParentFolderIds")), find)

    def CreateItem(self):
        disposition = self.op.get("MessageDisposition", "SaveOnly")
        saved = self.op.find(m("SavedItemFolderId"))

        def create(el):
            kind = local(el)
            mime = el.findtext(t("MimeContent"))
            now = datetime.now(timezone.utc)
            raw = base64.b64decode(mime) if mime else None
            props = message_props(raw, now) if raw else {}
            for child in el:
                if local(child) not in ("MimeContent", "ExtendedProperty"):
                    props[local(child)] = copy.deepcopy(child)
            ext = {int(p.find(t("ExtendedFieldURI")).get("PropertyTag"), 0):
                   (p.find(t("ExtendedFieldURI")).get("PropertyType"), p.findtext(t("Value")) or "")
                   for p in el.findall(t("ExtendedProperty"))}
            if kind == "Message" and disposition in ("SendOnly", "SendAndSaveCopy"):
                if raw is None:
                    raise EwsError("ErrorInvalidRequest", "Only messages with MimeContent can be sent.")
                self.send(raw)
                if disposition == "SendOnly":
                    return self.message()
                props.setdefault("IsRead", ET.Element(t("IsRead")))
                props["IsRead"].text = props["IsRead"].text or "true"
            folder = self.box.folder(saved[0]) if saved is not None else self.box.distinguished[
                {"CalendarItem": "calendar", "Contact": "contacts", "Task": "tasks"}.get(
                    kind, "sentitems" if disposition == "SendAndSaveCopy" else "drafts")]
            if kind == "Message":
                for name, value in (("IsRead", "false"), ("IsDraft", "true" if disposition == "SaveOnly"
                                                          and folder == self.box.distinguished["drafts"] else "false")):
                    if name not in props:
                        set_prop(props, name, value)
            if kind == "CalendarItem" and "UID" not in props:
                set_prop(props, "UID", uuid.uuid4().hex)
            if kind == "Task" and props.get("Status") is not None and props["Status"].text == "Completed":
                set_prop(props, "CompleteDate", iso(now))
            item = self.box.add_item(folder, kind, props, ext, raw)
            msg = self.message()
            if disposition == "SaveOnly" or kind != "Message":
                sub(sub(msg, m("Items")), t(kind)).append(ET.Element(t("ItemId"), Id=item["id"], ChangeKey=str(item["ck"])))

        self.each(self.op.find(m("Items")), create)

    def send(self, raw):
        msg = email.message_from_bytes(raw, policy=email.policy.default)
        rcpts = [a for _, a in email.utils.getaddresses([str(v) for h in ("To", "Cc", "Bcc") for v in msg.get_all(h, [])]) if a]
        if not rcpts:
            raise EwsError("ErrorInvalidRecipients", "At least one recipient isn't valid.")
        if msg["Bcc"] is not None:
            del msg["Bcc"]
            raw = msg.as_bytes(policy=email.policy.SMTP)
        host, _, port = self.smtp["host"].partition(":")
        try:
            with smtplib.SMTP(host, int(port or 25), timeout=30) as smtp:
                smtp.login(self.box.address, self.smtp["users"][self.box.address])
                smtp.sendmail(self.box.address, rcpts, raw)
        except (OSError, smtplib.SMTPException) as e:
            raise EwsError("ErrorMessageSubmissionBlocked", "The message could not be relayed: %s" % e)

    def UpdateItem(self):
        def update(change):
            item = self.box.item(change.find(t("ItemId")))
            fields = []
            for u in change.find(t("Updates")):
                uri, value = u[0], None
                if local(u) in ("SetItemField", "AppendToItemField"):
                    value = u[1][0] if local(uri) != "ExtendedFieldURI" else u[1].find(t("ExtendedProperty"))
                apply_field(item, uri, value)
                fields.append(uri.get("FieldURI"))
            self.box.log_item(item, "read" if set(fields) == {"message:IsRead"} else "update")
            sub(sub(self.message(), m("Items")), t(item["type"])).append(
                ET.Element(t("ItemId"), Id=item["id"], ChangeKey=str(item["ck"])))

        self.each(self.op.find(m("ItemChanges")), update)

    def DeleteItem(self):
        def delete(ref):
            item = self.box.item(ref)
            if "_occ_" in ref.get("Id"):
                at = datetime.strptime(ref.get("Id").split("_occ_")[1], "%Y%m%d%H%M%S").replace(tzinfo=timezone.utc)
                gone = item["props"].setdefault("DeletedOccurrences", ET.Element(t("DeletedOccurrences")))
                sub(sub(gone, t("DeletedOccurrence")), t("Start"), iso(at))
                self.box.log_item(item, "update")
            else:
                self.box.remove_item(item)
            self.message()

        self.each(self.op.find(m("ItemIds")), delete)

    def MoveItem(self):
        target = self.box.folder(self.op.find(m("ToFolderId"))[0])

        def move(ref):
            item = self.box.item(ref)
            self.box.remove_item(item)
            moved = self.box.add_item(target, item["type"], item["props"], item["ext"], item["mime"])
            sub(sub(self.message(), m("Items")), t(moved["type"])).append(
                ET.Element(t("ItemId"), Id=moved["id"], ChangeKey=str(moved["ck"])))

        self.each(self.op.find(m("ItemIds")), move)

    def CreateFolder(self):
        parent = self.box.folder(self.op.find(m("ParentFolderId"))[0])

        def create(el):
            name = el.findtext(t("DisplayName")) or ""
            if any(f["parent"] == parent and f["name"].lower() == name.lower() for f in self.box.folders.values()):
                raise EwsError("ErrorFolderExists", "A folder with the specified name already exists.")
            cls = el.findtext(t("FolderClass")) or {v: k for k, v in FOLDER_ELEMENT.items()}.get(local(el), "IPF.Note")
            self.folder_element(sub(self.message(), m("Folders")), self.box.add_folder(parent, name, cls), False)

        self.each(self.op.find(m("Folders")), create)

    def UpdateFolder(self):
        def update(change):
            fid = self.box.folder(change[0])
            for u in change.find(t("Updates")):
                if local(u) == "SetFolderField" and u[0].get("FieldURI") == "folder:DisplayName":
                    self.box.folders[fid]["name"] = u[1].findtext(t("DisplayName"))
            self.box.folder_log.append((self.box.next(), "update", fid))
            self.folder_element(sub(self.message(), m("Folders")), fid, False)

        self.each(self.op.find(m("FolderChanges")), update)

    def MoveFolder(self):
        target = self.box.folder(self.op.find(m("ToFolderId"))[0])

        def move(ref):
            fid = self.box.folder(ref)
            if fid == target or target in self.box.subfolders(fid):
                raise EwsError("ErrorMoveCopyFailed", "A folder cannot be moved into itself.")
            self.box.folders[fid]["parent"] = target
            self.box.folder_log.append((self.box.next(), "update", fid))
            self.folder_element(sub(self.message(), m("Folders")), fid, False)

        self.each(self.op.find(m("FolderIds")), move)

    def DeleteFolder(self):
        def delete(ref):
            fid = self.box.folder(ref)
            for child in list(self.box.subfolders(fid)) + [fid]:
                self.box.remove_folder(child)
            self.message()

        self.each(self.op.find(m("FolderIds")), delete)

    def EmptyFolder(self):
        def empty(ref):
            fid = self.box.folder(ref)
            for item in [i for i in self.box.items.values() if i["folder"] == fid]:
                self.box.remove_item(item)
            if self.op.get("DeleteSubFolders") == "true":
                for child in list(self.box.subfolders(fid)):
                    self.box.remove_folder(child)
            self.message()

        self.each(self.op.find(m("FolderIds")), empty)


# ---------------------------------------------------------------- HTTP

def envelope(body):
    env = ET.Element("{%s}Envelope" % SOAP)
    header = sub(env, "{%s}Header" % SOAP)
    sub(header, t("ServerVersionInfo"), MajorVersion="15", MinorVersion="1", MajorBuildNumber="2507",
        MinorBuildNumber="6", Version="V2017_07_11")
    sub(env, "{%s}Body" % SOAP).append(body)
    return b'<?xml version="1.0" encoding="utf-8"?>' + ET.tostring(env)


def fault(code, text):
    f = ET.Element("{%s}Fault" % SOAP)
    sub(f, "faultcode", "a:" + code)
    sub(f, "faultstring", text)
    sub(sub(f, "detail"), t("ResponseCode"), code)
    return f


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    boxes, users, smtp, lock = {}, {}, {}, threading.Lock()

    def reply(self, status, body, extra=()):
        self.send_response(status)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        for name, value in extra:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        if self.path.split("?")[0].lower() != "/ews/exchange.asmx":
            return self.reply(404, b"")
        user = None
        scheme, _, value = (self.headers.get("Authorization") or "").partition(" ")
        if scheme.lower() == "basic":
            name, _, password = base64.b64decode(value).decode("utf-8", "replace").partition(":")
            user = name if self.users.get(name) == password else None
        if user is None:
            return self.reply(401, b"", [("WWW-Authenticate", 'Basic realm="EWS"')])
        try:
            op = ET.fromstring(data).find("{%s}Body" % SOAP)[0]
        except (ET.ParseError, TypeError, IndexError):
            return self.reply(500, envelope(fault("ErrorInvalidRequest", "The request is not a SOAP envelope.")))
        request = Request(self.boxes[user], op, self.smtp)
        work = getattr(Request, local(op), None) if op.tag.startswith("{%s}" % M) else None
        if work is None:
            return self.reply(500, envelope(fault("ErrorInvalidRequest", "Operation %s is not served." % local(op))))
        with self.lock:
            try:
                work(request)
            except EwsError as e:
                request.message(e)
            except Exception as e:  # a fault rather than a dropped connection
                return self.reply(500, envelope(fault("ErrorInternalServerError", "%s: %s" % (type(e).__name__, e))))
        self.reply(200, envelope(request.response))

    def log_message(self, fmt, *args):
        print("%s %s" % (self.address_string(), fmt % args), flush=True)


def main():
    parser = argparse.ArgumentParser(description="EWS stand-in for IxneVio's tests")
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=22081)
    parser.add_argument("--smtp", default="127.0.0.1:22587", help="SMTP server mail is relayed to (host:port)")
    parser.add_argument("--user", action="append", required=True, help="address:password, repeatable")
    args = parser.parse_args()
    for entry in args.user:
        address, _, password = entry.partition(":")
        Handler.users[address] = password
        Handler.boxes[address] = Mailbox(address)
    Handler.smtp = {"host": args.smtp, "users": Handler.users}
    server = ThreadingHTTPServer((args.host, args.port), Handler)
    print("EWS stand-in on %s:%d" % (args.host, args.port), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
