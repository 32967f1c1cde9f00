<?xml version="1.0" encoding="utf-8"?>
<structure>
  <globalstyles>
    <rule url="style.css"/>
    <rules selector=".old"><media><media value="all"/></media><rule color="red" font-weight="bold"/></rules>
  </globalstyles>
  <mainparts><children><globaltemplate><children>
    <template match="/" subtype="source"><children>
      <autocalc xpath="Файл/Документ/@Номер"/>
      <template match="Файл" subtype="element"><children>
        <template match="Документ" subtype="element"><children>
          <paragraph><children>
            <text fixtext="Счет №"><styles border="solid #cc0000 3px" border-collapse="collapse" padding="5px 10px"/><properties class="hdr"/></text>
            <autocalc xpath="@Номер"/>
            <newline/>
          </children></paragraph>
          <tgrid><styles width="100%"/><properties class="tab"/><children>
            <tgridbody-cols><children><tgridcol><styles width="60%"/></tgridcol><tgridcol/></children></tgridbody-cols>
            <tgridbody-rows><children>
              <template match="Строка" subtype="element"><children>
                <tgridrow><children>
                  <tgridcell><children><autocalc xpath="@Наим"/></children></tgridcell>
                  <tgridcell><children><autocalc xpath="@Сумма"/></children></tgridcell>
                </children></tgridrow>
              </children></template>
            </children></tgridbody-rows>
          </children></tgrid>
          <condition><children>
            <conditionbranch xpath="count(Строка) &gt; 5"><children><text fixtext="Много"/></children></conditionbranch>
            <conditionbranch xpath="Строка[@Наим='Хлеб']"><children><text fixtext="Есть хлеб"/></children></conditionbranch>
            <conditionbranch><children><text fixtext="Иначе"/></children></conditionbranch>
          </children></condition>
          <paragraph><children>
            <text fixtext="Итого"><styles border="none"/></text>
            <autocalc xpath="'No ', @Номер"/>
          </children></paragraph>
        </children></template>
      </children></template>
    </children></template>
  </children></globaltemplate></children></mainparts>
</structure>
