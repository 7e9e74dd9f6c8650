        * = $1000
        lda value
        .data
value   .byte $42
        .bss
buffer  .ds 2
        .code
        ldx buffer
        .segment "Tables", $4000
        .byte 1, 2
