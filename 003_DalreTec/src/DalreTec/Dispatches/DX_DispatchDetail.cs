/*
 * A modal dialog for picking one item to ship for a given vendor. Execute stores the vendor
 * number, fills the part and reference combo boxes from the database, sets the accept button's
 * state, then shows the form. Changing the part or reference number looks up its name or title
 * through Connector and rechecks the input. Validate enables the accept button only when a part
 * number, a non-zero quantity and a reference number are all filled in. After the dialog closes,
 * callers read the entries back through the Get methods; the lists and vendor number are only set
 * up inside Execute.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.Connector;

namespace DalreTec.Dispatches;

/// <summary>
/// 出荷品目編集ダイアログ
/// </summary>
public class DX_DispatchDetail : Base.BaseDialog
{
    internal Zentevik.Controls.AcLabel Label1;
    internal Zentevik.Controls.AcLabel Label3;
    internal Zentevik.Controls.AcLabel Label4;
    internal Zentevik.Controls.AcLabel Label6;
    internal Zentevik.Controls.AcEdit bxQuantity;
    internal Zentevik.Controls.AcComboBox bxReferenceNo;
    internal Zentevik.Controls.AcMemo bxDescription;
    internal Zentevik.Controls.AcComboBox bxPartNo;
    internal Zentevik.Controls.AcMemo bxPartName;
    internal Zentevik.Controls.AcMemo bxReferenceTitle;

    /// <summary>
    /// Vendor number set by Execute and used to filter both lists; an empty value makes Execute
    /// return false without showing anything.
    /// </summary>
    private string _vendorNo = "";

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public DX_DispatchDetail()
    {
        // コントロールを構築
        BuildControls();

        // イベントを登録
        bxPartNo.TextChanged += (_, _) => PartNoChange();
        bxReferenceNo.TextChanged += (_, _) => ReferenceNoChange();
        // Quantity edits only rerun the check, while the part and reference handlers also look up
        // a display text first. The handlers are attached after BuildControls because the fields
        // are null until then.
        bxQuantity.TextChanged += (_, _) => Validate();
    }

    /// <summary>
    /// ダイアログを表示
    /// </summary>
    public bool Execute(string vendorNo)
    {
        // 仕入先No
        _vendorNo = vendorNo;

        // With no vendor there is nothing to list, so the dialog is not shown and the call reports
        // no selection.
        if(_vendorNo == "")
        {
            return false;
        }

        // 諸品目を更新
        SetupItems();

        // 検査
        Validate();

        var res = ShowDialog();

        // Either Yes or OK counts as accepted; any other result, such as closing the window,
        // returns false.
        return res is DialogResult.Yes or DialogResult.OK;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Clear()
    {
        bxPartNo.ItemIndex = -1;
        bxPartName.Text = "";
        bxDescription.Text = "";
        // Quantity resets to 1, so only a part and a reference need choosing before the dialog can
        // be accepted.
        bxQuantity.Text = "1";
        bxReferenceNo.ItemIndex = -1;
        bxReferenceTitle.Text = "";
    }

    /// <summary>
    /// 数量を返す
    /// </summary>
    public int GetQuantity()
    {
        // Empty text or text that is not a whole number, such as "abc" or "1.5", yields 0, which
        // Validate treats as missing. A negative value such as "-3" parses and passes.
        if(int.TryParse(bxQuantity.Text, out var quantity) == false)
        {
            return 0;
        }

        return quantity;
    }

    /// <summary>
    /// 備考を返す
    /// </summary>
    public string GetComment()
    {
        return bxDescription.Text;
    }

    /// <summary>
    /// 品番を返す
    /// </summary>
    public string GetPartNo()
    {
        return bxPartNo.Text;
    }

    /// <summary>
    /// 参照No.を返す
    /// </summary>
    public string GetReferenceNo()
    {
        return bxReferenceNo.Text;
    }

    /// <summary>
    /// 品番のイベント
    /// </summary>
    private void PartNoChange()
    {
        // 品名をクリア
        bxPartName.Text = "";

        // 品名を読み込む
        var tbl = Connector?.GetValue("name", "parts", "no = "
            + Connector.VarToSql(bxPartNo.Text));

        // 品名をセット
        if(tbl is not DBNull and not null)
        {
            // A found name replaces the cleared text; a part number with no match, or a null
            // Connector, leaves the name empty.
            bxPartName.Text = Convert.ToString(tbl) ?? "";
        }

        // 検査
        Validate();
    }

    /// <summary>
    /// 参照No.のイベント
    /// </summary>
    private void ReferenceNoChange()
    {
        // タイトルをクリア
        bxReferenceTitle.Text = "";

        // タイトルを読み込む
        var tbl = Connector?.GetValue("title", "issues", "no = "
            + Connector.VarToSql(bxReferenceNo.Text));

        // タイトルをセット
        if(tbl is not DBNull and not null)
        {
            bxReferenceTitle.Text = Convert.ToString(tbl) ?? "";
        }

        // 検査
        Validate();
    }

    /// <summary>
    /// 諸品目を更新
    /// </summary>
    private void SetupItems()
    {
        // 初期化
        Clear();

        // Without a connection no query runs, so the combo box items are left as they were; Clear
        // only reset the selections and texts.
        if(Connector is null)
        {
            return;
        }

        // 品番
        var tblPartNo = Connector.OpenQuery("SELECT part_companies.*"
            + " FROM part_companies INNER JOIN parts ON part_companies.part_no = parts.no"
            + " WHERE (part_companies.company_no = " + Connector.VarToSql(_vendorNo)
            + ") AND (parts.status = 1) AND (part_companies.active > 0)"
            + " ORDER BY part_companies.part_no;");

        // クリア
        bxPartNo.Items.Clear();

        // 追加
        foreach(DataRow r in tblPartNo.Rows)
        {
            // Only parts linked to this vendor, with part status 1 and an active link, are
            // offered, sorted by part number.
            bxPartNo.Items.Add(Convert.ToString(r["part_no"]) ?? "");
        }

        // 参照No.
        var tblReferenceNo = Connector.OpenQuery("SELECT issues.no, issues.title"
            + " FROM issues"
            + " WHERE (issues.company_no = " + Connector.VarToSql(_vendorNo)
            + ") AND (issues.date >= " + Connector.VarToSql(DateTime.Today.AddDays(-360))
            + ") ORDER BY issues.date DESC;");

        // クリア
        bxReferenceNo.Items.Clear();

        // 追加
        foreach(DataRow r in tblReferenceNo.Rows)
        {
            // References are this vendor's issues dated no earlier than 360 days before today,
            // newest first; an issue dated exactly 360 days back is still listed, one dated 361
            // days back is not.
            bxReferenceNo.Items.Add(Convert.ToString(r["no"]) ?? "");
        }
    }

    /// <summary>
    /// 検査
    /// </summary>
    private void Validate()
    {
        // Runs after every part, reference or quantity change and once in Execute. For example, a
        // chosen part and reference with quantity "0" give false, so accept stays disabled.
        YesButton.Enabled = GetPartNo()      != ""
                            && GetQuantity() != 0
                            && GetReferenceNo() != "";
    }

    /// <summary>
    /// コントロールを構築
    /// </summary>
    private void BuildControls()
    {
        // フッターを構築
        BuildFooter();

        // Layout is suspended while the controls are created and only resumed once all of them
        // have been added.
        SuspendLayout();

        ClientSize      = new  Size(371, 322);
        Text            = Base.Res.Term.DeliveryDetail;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition   = FormStartPosition.CenterParent;

        YesButton.Text   = Base.Res.Command.Accept;
        // Only the accept button is shown, so the dialog has no separate reject button.
        NoButton.Visible = false;

        Label1            = new ();
        Label1.Name       = "Label1";
        Label1.SetBounds(8, 8, 52, 15);
        Label1.AutoSize   = true;
        Label1.Text       =Base.Res.Term.ItemNo;

        Label3          = new ();
        Label3.Name     = "Label3";
        Label3.SetBounds(8, 99, 65, 15);
        Label3.AutoSize = true;
        Label3.Text     = Base.Res.Term.Comment;

        Label4          = new ();
        Label4.Name     = "Label4";
        Label4.SetBounds(6, 154, 52, 15);
        Label4.AutoSize = true;
        Label4.Text     = Base.Res.Term.Quantity;

        Label6          = new ();
        Label6.Name     = "Label6";
        Label6.SetBounds(8, 198, 68, 15);
        Label6.AutoSize = true;
        Label6.Text     = Base.Res.Term.ReferenceNo;

        bxQuantity         = new  Zentevik.Controls.AcEdit();
        bxQuantity.Name     = "bxQuantity";
        bxQuantity.SetBounds(112, 154, 217, 23);
        bxQuantity.Text     = "1";
        bxQuantity.TabIndex = 0;

        bxReferenceNo          = new  Zentevik.Controls.AcComboBox();
        bxReferenceNo.Name     = "bxReferenceNo";
        bxReferenceNo.SetBounds(112, 195, 246, 23);
        bxReferenceNo.TabIndex = 2;

        bxDescription          = new  Zentevik.Controls.AcMemo();
        bxDescription.Name     = "bxDescription";
        bxDescription.SetBounds(112, 104, 246, 44);
        bxDescription.TabIndex = 3;

        bxPartNo          = new  Zentevik.Controls.AcComboBox();
        bxPartNo.Name     = "bxPartNo";
        bxPartNo.SetBounds(110, 8, 248, 23);
        bxPartNo.TabIndex = 4;

        bxPartName          = new  Zentevik.Controls.AcMemo();
        bxPartName.Name     = "bxPartName";
        bxPartName.SetBounds(112, 36, 246, 44);
        bxPartName.TabStop  = false;
        bxPartName.ReadOnly = true;
        bxPartName.TabIndex = 5;

        bxReferenceTitle          = new  Zentevik.Controls.AcMemo();
        bxReferenceTitle.Name     = "bxReferenceTitle";
        bxReferenceTitle.SetBounds(112, 224, 246, 44);
        bxReferenceTitle.TabStop  = false;
        bxReferenceTitle.ReadOnly = true;
        bxReferenceTitle.TabIndex = 6;

        Controls.Add(Label1);
        Controls.Add(Label3);
        Controls.Add(Label4);
        Controls.Add(Label6);
        Controls.Add(bxQuantity);
        Controls.Add(bxReferenceNo);
        Controls.Add(bxDescription);
        Controls.Add(bxPartNo);
        Controls.Add(bxPartName);
        Controls.Add(bxReferenceTitle);
        // Moving the footer panel to the back of the z-order keeps it behind the fields added
        // above.
        FooterPanel.SendToBack();

        ResumeLayout(false);
    }
}
